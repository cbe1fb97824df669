/*
 * Lists server release levels as int-backed values, numbered from zero upward.
 */
namespace Valnonex.Empirum.Api
{
	public enum EmpirumVersion : int
	{
		V12 = 0,
		V12R2 = 1,
		V14 = 2,
		V14Sp1 = 3,
	}
}
