namespace talnerex.LicenseManager.BizLogic.Components.LicenseDemand
{
  /// <summary>
  /// This gives the outcome of consolidating one demand. Only NotConsolidated means no rule
  /// applied.
  /// </summary>
  public enum ConsolidateDemandResult
  {
    /// <summary>
    ///   Result of consolidation is about that demand can't be consolidated by any rule.
    /// </summary>
    NotConsolidated,

    /// <summary>
    /// Consolidation processing was skipped since demand is already consolidated.
    /// </summary>
    AlreadyConsolidated,

    /// <summary>
    /// Software installation is for a "Second Copy" of a Software e.g. acrobat+acrobat_rus.
    /// The second copy will be compensated by the first one.
    /// </summary>
    SecondCopy,

    /// <summary>
    /// Software is a "SUITE" (OS and AV) and software will be compensated by its suite components.
    /// </summary>
    Suite,

    /// <summary>
    /// Virtual Instance / Virtual machines have some Microsoft specific restriction:
    /// In a virtual environment, each virtual processor in the Virtual Machine counts as a core in Virtualized datacenter edition for accounting purposes.
    /// This feature determines that manual compensations from previous revision are not valid by moving vm to the new host and load license requirement for the host.
    /// </summary>
    VirtualInstance,

    /// <summary>
    /// Done in cases when result of getting installations is empty and we need to set NotRelevant either for scenario
    /// ReconciliationPathOption_VM = "Apply to virtual software installations"
    /// or for any case when we need to mark demand as not relevant for some reason
    /// </summary>
    NotRelevant,

    /// <summary>
    /// Special result in case of software downgrade
    /// </summary>
    Downgrade,
  }
}
