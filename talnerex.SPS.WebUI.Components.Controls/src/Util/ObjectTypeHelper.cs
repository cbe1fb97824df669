using System;

namespace talnerex.SPS.WebUI.Components.Controls.Util {
	/// <summary>
	/// Helper class for tasks related to object types.
	/// </summary>
	public class ObjectTypeHelper {
		/// <summary>
		/// Gets URL of page for editing or creating object of specified type.
		/// This depends on whether property "DisplaySPSWizard" was set to true in class definition.
		/// </summary>
		/// <param name="objectTypeId">GUID of object type.</param>
		/// <returns>URL for loading create/edit page.</returns>
		public static string GetCreateObjectUrl(Guid objectTypeId) {
			bool displaySPSWizard;
			// A missing or unparsable flag counts as false and falls back to the property dialog.
			if (bool.TryParse(Convert.ToString(talnerex.SPS.DataLayer.SPSDataEngineSchemaReader.TypeGetMetaInfo(objectTypeId, "DisplaySPSWizard")), out displaySPSWizard) && displaySPSWizard) {
				if (talnerex.SPS.DataLayer.SPSDataEngineSchemaReader.TypeGetMetaInfo(objectTypeId, "SPSWizardID") != null) { // this is if object type has defined property containing assigned wizard
					// The stored wizard ID must be a valid Guid string, or the Guid constructor
					// throws.
					return string.Format("/SPS/Controls/Wizards/WizardContainer.aspx?WizardID={0}&UseAsFrame=true", new Guid(talnerex.SPS.DataLayer.SPSDataEngineSchemaReader.TypeGetMetaInfo(objectTypeId, "SPSWizardID")));
				}
			}
			return string.Format("/SPS/Controls/Dialogs/PropertyDialogs/PropertyDialogContainer.aspx?ObjectTypeID={0}", objectTypeId);
		}
	}
}
