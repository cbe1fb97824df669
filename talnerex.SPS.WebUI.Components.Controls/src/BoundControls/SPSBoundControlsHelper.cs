/*
 * Extension that colours a bound control's background by whether a value is required: pale yellow
 * (255, 255, 205) when the control is mandatory or the schema attribute disallows null, white
 * otherwise. The colour goes to styledControl, or to the control itself when none is given. On any
 * exception it writes a trace line under the BOUNDCONTROL category, then makes the control
 * read-only if it supports that, else disables it.
 */
using System;
using System.Drawing;
using System.Web.UI.WebControls;
using WebUIResouces = talnerex.SPS.WebUI.Resources;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
	public static class SPSBoundControlsHelper
	{
		public static void UpdateRequiredState<T>(this T ctrl, WebControl styledControl = null) where T : WebControl, ISPSAttributeControl
		{
			try
			{
				IMandatoryControl required = ctrl as IMandatoryControl;
				bool mandatory = required != null && required.IsMandatory;
				if (styledControl == null)
				{
					styledControl = ctrl;
				}

                DataLayer.SPSReaderAttributeCollection collection = DataLayer.SPSDataEngineSchemaReader.ClassAttributeCollection(ctrl.SpsClass);
                DataLayer.SPSReaderAttribute attribute = collection[ctrl.SpsAttribute];

                bool notNull = attribute != null && attribute.AllowNull == DataLayer.Schema.AttributeAllowNull.NotAllowNull;
				
				Color backColor = (notNull || mandatory) ? Color.FromArgb(255, 255, 205) : Color.White;
				styledControl.BackColor = backColor;
            }
			catch (Exception ex)
            {
				string msg = string.Format("Failed to get attribute. CtrlID = {0}, Class = {1}, Attribute = {2}. {3}.", 
					ctrl.ID, ctrl.SpsClass, ctrl.SpsAttribute, ex.Message + ". " + ex);
				System.Diagnostics.Trace.WriteLine(msg, "BOUNDCONTROL");

				if(ctrl is ISPSControl)
				{
					(ctrl as ISPSControl).ReadOnly = true;
				}
				else
				{
					ctrl.Enabled = false;
				}
			}
		}
	}
}
