/*
 * Escalation kinds: none, reaction or solution, each plain or OLA.
 */
namespace talnerex.ServiceManager.BizLogic.EscalationManager
{
	public enum EscalationType
	{
		None,
		Reaction,
		Solution,
		OlaReaction,
		OlaSolution
	}
}
