/*
 * Builds the location of a type's ClientDataChecks.js, either as a file-system path under a given
 * web root or as a site-relative URL under /SPS, using the type's name as the folder. Types whose
 * protection level is Custom get a User folder in front. For a Custom type named Person, the URL
 * is /SPS/User/DlgControls/Person/ClientDataChecks.js.
 */
using System;
using talnerex.SPS.BizLayer;
using talnerex.SPS.BizLayer.Client;
using talnerex.SPS.BizLayer.Common;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.Security;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Resources;

namespace talnerex.SPS.WebUI.Components.Controls.Dialogs.PropertyDialogs
{
	public class AvailableJScriptPath
	{
		private static ResHelper _res = GRM.GetHelper(typeof(AvailableJScriptPath));

		public static string GetSPSJScriptTypePath(string webRootPath, Guid typeId)
		{
			// An empty type Guid is checked before the root path, so it is the one reported when
			// both are missing.
			if (typeId == Guid.Empty)
			{
				throw new ArgumentNullException("typeId");
			}
			if (string.IsNullOrEmpty(webRootPath))
			{
				throw new ArgumentNullException("webRootPath");
			}
			ProtectionLevel cIType = GetCIType(typeId);
			string fullname = string.Empty;
			switch (cIType)
			{
				default:
					fullname = string.Format("{0}\\DlgControls\\{1}\\ClientDataChecks.js"
						, webRootPath, SPSDataEngineSchemaReader.TypeGetNameFromID(typeId));
					break;
				case ProtectionLevel.Custom:
					fullname = string.Format("{0}\\User\\DlgControls\\{1}\\ClientDataChecks.js"
						, webRootPath, SPSDataEngineSchemaReader.TypeGetNameFromID(typeId));
					break;
			}
			return fullname;
		}

		/// <summary>
		/// Throws with a localized message when the schema has no such type, so both path builders
		/// fail before any formatting.
		/// </summary>
		private static ProtectionLevel GetCIType(Guid typeId)
		{
			if (!SPSDataEngineSchemaReader.TypeExists(typeId))
			{
				throw new Exception(_res.GetTypeString("SelectedTypeNotFound"));
			}

			ObjectType ot = SPSDataEngineSchemaReader.ObjectTypes[typeId];
			return ot.ProtectionLevel;
		}
		public static string GetSPSJScriptTypePathRelated(Guid typeId)
		{
			if (typeId == Guid.Empty)
			{
				throw new ArgumentNullException("typeId");
			}
			ProtectionLevel cIType = GetCIType(typeId);
			string fullname = string.Empty;
			switch (cIType)
			{
				default:
					fullname = string.Format("/SPS/DlgControls/{0}/ClientDataChecks.js", SPSDataEngineSchemaReader.TypeGetNameFromID(typeId));
					break;
				case ProtectionLevel.Custom:
					fullname = string.Format("/SPS/User/DlgControls/{0}/ClientDataChecks.js", SPSDataEngineSchemaReader.TypeGetNameFromID(typeId));
					break;
			}
			return fullname;
		}
	}
}
