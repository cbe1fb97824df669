/*
 * Empty serializable type used as the data type argument of wizard page controls.
 */
using System;

namespace talnerex.SPS.WebUI.Components.Controls.Wizards.WizardTemplates
{
    [Serializable]
    public class ObjectData
    {
        public ObjectData()
        {
        }
    }
}
