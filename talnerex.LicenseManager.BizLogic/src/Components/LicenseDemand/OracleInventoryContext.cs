/*
 * Distinguishes an Oracle database inventory context from an AIX server one.
 */
namespace talnerex.LicenseManager.BizLogic.Components.LicenseDemand
{
	internal enum OracleInventoryContext
	{
		OracleDatabase,
		AIXServer
	}
}
