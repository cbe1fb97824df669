/*
 * Contract for registering three kinds of events, each passed with its own context type.
 */
namespace Valnonex.Contracts.Platform.ComplianceRules
{
    public interface IComplianceRuleManager
    {
        void RegisterEvent(ExternalEventContext context);
        void RegisterTypeInsertEvent(TypeInsertEventContext context);
        void RegisterActionEvent(ActionEventContext context);
    }
}
