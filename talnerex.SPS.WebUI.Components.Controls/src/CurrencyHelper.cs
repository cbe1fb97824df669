/*
 * Declares a currency helper class that has no members.
 */
using talnerex.SPS.WebUI.Components;
using talnerex.SPS.Utility.GlobalConfiguration;
using talnerex.SPS.WebUI.Components.Controls;

namespace talnerex.SPS.WebUI.Components.Controls
{
    public class CurrencyHelper
    {
    }
}
