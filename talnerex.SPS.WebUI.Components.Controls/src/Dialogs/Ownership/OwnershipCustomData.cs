/*
 * Custom data hook for ownership dialogs. On Apply or OK, and only when CurrentAction is Create,
 * PreActions fills empty OU, CostCenter and Location columns in the object's SPSCommonClassBase
 * row with global default ids. All other events and the PostActions, OnRollback and OnCommit hooks
 * do nothing.
 */
using System;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Transaction;
using talnerex.SPS.Utility;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.BizLayer;
using talnerex.SPS.BizLayer.Objects;
using talnerex.SPS.DataLayer.Security;
using System.Data.SqlClient;
using talnerex.SPS.History;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.Security;


namespace talnerex.SPS.WebUI.Components.Controls.Dialogs.Ownership
{
    [Serializable()]
    class OwnershipCustomData : ICustomData
    {
        /// <summary>
        /// Must be set to FormAction.Create for the ownership defaults to be applied.
        /// </summary>
        public FormAction CurrentAction;

        #region ICustomData Members

        public void PreActions(ControlEventInfo eventInfo, SPSTransaction transaction)
        {
            switch (eventInfo.FireEvent)
            {
                case ControlEvent.ApplyFired:
                case ControlEvent.OkFired:
                    {
                        if (CurrentAction == FormAction.Create)
                        {
                            // Needs eventInfo.SpsObject to be non-null. That field is not
                            // serialized in ControlEventInfo, so it must be set on the instance
                            // passed in here.
                            CheckOwhership(eventInfo.SpsObject);
                        }
                        break;
                    }
                case ControlEvent.CancelFired:
                    {
                        break;
                    }
            }

        }

        public void PostActions(ControlEventInfo eventInfo, SPSTransaction transaction)
        {
            switch (eventInfo.FireEvent)
            {
                case ControlEvent.ApplyFired:
                    {
                        break;
                    }
                case ControlEvent.OkFired:
                    {
                        break;
                    }
                case ControlEvent.CancelFired:
                    {
                        break;
                    }
            }
        }

        public void OnRollback(ControlEventInfo eventInfo)
        {
        }

        public void OnCommit(ControlEventInfo eventInfo)
        {
        }
        #endregion
     

        #region Private

        /// <summary>
        /// Checks each of the three columns on its own. A column is filled when it is DBNull or
        /// Guid.Empty, unless the row's Expression-ObjectID equals the matching global object id.
        /// For example, a new object whose Expression-ObjectID is GlobalOrgUnitObjectID keeps an
        /// empty OU but still gets the global CostCenter and Location. The parse uses Guid.Empty as
        /// its fallback.
        /// </summary>
        private void CheckOwhership(SPSObject spsObject)
        {
            System.Data.DataRow cmnRow = spsObject["SPSCommonClassBase"];

            //if no other value is entered, assign the GLOBAL objects
            Guid prfieldValueObjId = ConvertHelper.ParseGuid(cmnRow["Expression-ObjectID"], Guid.Empty);

            if ((cmnRow.IsNull("OU") || (Guid)cmnRow["OU"] == Guid.Empty)
                    && prfieldValueObjId != CommonDimensions.GlobalOrgUnitObjectID)
            {
                cmnRow["OU"] = CommonDimensions.GlobalOrgUnitID;
            }

            if ((cmnRow.IsNull("CostCenter") || (Guid)cmnRow["CostCenter"] == Guid.Empty)
                    && prfieldValueObjId != CommonDimensions.GlobalCostCenterObjectID)
            {
                cmnRow["CostCenter"] = CommonDimensions.GlobalCostCenterID;
            }

            if ((cmnRow.IsNull("Location") || (Guid)cmnRow["Location"] == Guid.Empty)
                    && prfieldValueObjId != CommonDimensions.GlobalLocationObjectID)
            {
                cmnRow["Location"] = CommonDimensions.GlobalLocationID;
            }
        }
        #endregion
    }
}
