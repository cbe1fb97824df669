/*
 * An empty subclass of WebNumericEdit that adds no members or behavior.
 */
using Infragistics.WebUI.WebDataInput;

namespace talnerex.SPS.WebUI.Components.Controls
{
    public class BaseNumericEdit : WebNumericEdit
    { 
    }
}
