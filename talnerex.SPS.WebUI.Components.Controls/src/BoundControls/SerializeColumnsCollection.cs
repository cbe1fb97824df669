/*
 * A grid column collection marked serializable, adding nothing beyond the base collection's
 * parameterless construction.
 */
using System;
using System.Security.Permissions;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
    [Serializable]
    public class SerializeColumnsCollection : Infragistics.WebUI.UltraWebGrid.ColumnsCollection
    {
        public SerializeColumnsCollection()
            : base()
        { 
        
        }     
    }    
}
