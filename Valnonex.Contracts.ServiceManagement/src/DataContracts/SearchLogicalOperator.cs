/*
 * Values start at 1, so an unset field holds 0 and matches neither operator.
 */
namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
  public enum SearchLogicalOperator
  {
    And = 1,
    Or = 2
  }
}
