/*
 * Extends TemplateInfo with one integer task type code.
 */
namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
	public class TaskTemplateInfo : TemplateInfo
    {
		public int TaskType { get; set; }
    }
}
