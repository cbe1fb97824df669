/*
 * Content widget kinds, numbered 0 to 3 from Dialog to Wizard.
 */
namespace Valnonex.ServiceRepository.Contracts.DataContracts.Security
{
    public enum ContentWidgetType
    {
        Dialog,           
        ObjectDetails,       
        List,
        Wizard
    }
}
