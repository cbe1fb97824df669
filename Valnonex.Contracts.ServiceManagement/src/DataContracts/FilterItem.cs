/*
 * Pairs an integer filter value with the text shown for it; the constructor sets both.
 */
namespace Valnonex.Contracts.ServiceManagement.DataContracts;

public class FilterItem
{
    public int Value { get; set; }

    public string DisplayValue { get; set; }

    public FilterItem(int value, string displayValue)
    {
        Value = value;
        DisplayValue = displayValue;
    }
}
