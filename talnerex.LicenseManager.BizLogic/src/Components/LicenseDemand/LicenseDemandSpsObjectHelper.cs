/*
 * Writes license demand fields onto one SPS object through its demand base row and its common row,
 * which the constructor looks up once so every setter edits the same in-memory rows. Most setters
 * treat an empty Guid or empty string as "keep the stored value". AddNewSource instead creates a
 * separate source fragment on the object.
 */
using System;
using System.Data;
using Valnonex.Common;
using Valnonex.DataLayer.Common;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Components.License;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using talnerex.SPS.DataLayer;

namespace talnerex.LicenseManager.BizLogic.Components.LicenseDemand
{
	/// <summary>
	/// Helper object to handles operations related to a specific spsObject
	/// </summary>
	class LicenseDemandSpsObjectHelper
	{
		private readonly SPSObject _spsObject;
		private readonly DataRow _demandRow;
		private readonly DataRow _commonRow;

		public LicenseDemandSpsObjectHelper(SPSObject spsObject)
		{
			_spsObject = spsObject;
			_demandRow = spsObject["LCMLicenseDemandClassBase"];
			_commonRow = spsObject["SPSCommonClassBase"];
		}

		/// <summary>
		/// A non-empty model is written, and changed reports whether it differs from the stored
		/// one: stored A with new B gives true. An empty model keeps the stored value, with
		/// DefaultLicenseModel as the ParseGuid fallback, writes it back and reports false.
		/// </summary>
		public void SetLicenseModel(Guid licenseModel, out bool changed)
		{
			if (licenseModel != Guid.Empty)
			{
				Guid oldLicenseModel = ConvertHelper.ParseGuid(_demandRow["LicenseModel"], Guid.Empty);
				changed = (oldLicenseModel != licenseModel);
				_demandRow["LicenseModel"] = licenseModel;
			}
			else
			{
				changed = false;
				licenseModel = ConvertHelper.ParseGuid(_demandRow["LicenseModel"], DataSchemaHelper.DefaultLicenseModel);
				_demandRow["LicenseModel"] = licenseModel;
			}
		}

		/// <summary>
		/// An empty target clears Target and marks the demand anonymous; a real target is written
		/// but Anonymous is left as stored.
		/// </summary>
		public void SetTargetOrAnonymous(Guid target)
		{
			if (target == Guid.Empty)
			{
				_demandRow["Target"] = DBNull.Value;
				_demandRow["Anonymous"] = 1;
			}
			else
			{
				_demandRow["Target"] = target;
			}
		}

		/// <summary>
		/// Each value is written only when non-empty, so one can be updated without clearing the
		/// others.
		/// </summary>
		public void SetOwnership(Guid ou, Guid costCenter, Guid location)
		{
			if (ou != Guid.Empty)
			{
				_commonRow["OU"] = ou;
			}
			if (location != Guid.Empty)
			{
				_commonRow["Location"] = location;
			}
			if (costCenter != Guid.Empty)
			{
				_commonRow["CostCenter"] = costCenter;
			}
		}

		/// <summary>
		/// Notes accumulate in Reason: stored "a" plus new "b" becomes "a", a newline, then "b".
		/// Null or empty input changes nothing.
		/// </summary>
		public void SetNotes(string notes)
		{
			if (string.IsNullOrEmpty(notes))
				return;

			var oldNotes = ConvertHelper.ParseString(_demandRow["Reason"], string.Empty);
			if (string.IsNullOrEmpty(oldNotes))
			{
				_demandRow["Reason"] = notes;
			}
			else
				_demandRow["Reason"] = oldNotes + Environment.NewLine + notes;
		}

		public void AddNewSource(LicenseDemandInfo demandInfo, DateTime createdDate)
		{
			var fragmentTable = _spsObject.CreateFragment("LCMLicenseDemandClassSource", SequentialGuid.NewSqlGuid());
			// Software installation demands store CustomSource; every other source stores the
			// enum's integer value.
			fragmentTable["Source"] = demandInfo.Source == LicenseDemandSource.SoftwareInstallation
				? demandInfo.CustomSource
				: (int)demandInfo.Source;
			fragmentTable["Count"] = demandInfo.Count;
			fragmentTable["Created"] = createdDate;

			if (demandInfo.SourceID != Guid.Empty)
			{
				string fieldName = DemandSourceFieldMapper.GetSourceFieldNameByType(demandInfo.Source, demandInfo.CustomSourceRelationName);
				if (string.IsNullOrEmpty(fieldName))
					return;

				fragmentTable[fieldName] = demandInfo.SourceID;
			}

			_spsObject.AddFragment("LCMLicenseDemandClassSource", fragmentTable);
		}
	}
}
