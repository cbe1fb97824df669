/*
 * Shows the last step of the add-dependency wizard and writes the result into the object held in
 * an ObjectWriter session. On first display it loads the selected object's name. It also reads the
 * dependent and backup rows picked on the start page, from the class stored in
 * UserData.CustomData.ObjectClassName, and keeps their common IDs and availability values in
 * UserData. OnComplete then opens the session object, creates or updates an
 * SPSObjectClassDependency row through FillFragment, and releases the session. Both steps depend
 * on the UserData that the start page's CollectPageData filled.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using talnerex.SPS.BizLayer.Services.ObjectWriter;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls.Wizards.WizardTemplates;

namespace talnerex.Portal.WebUI.Wizards.AddDependency
{
    public class FinishPage : WizardDataPageControl<DependencyInfo>
    {
        /// <summary>
        /// StartPage.OnNext passes this ID to Wizard.SetNextPage to move to this page.
        /// </summary>
        internal static Guid FinishPageID = new Guid("3793d97b-ce6d-4043-9ff9-68a5ea8f9390");

        protected HtmlAnchor CurrentObjLink;
        protected HtmlAnchor DependentObjLink;
        protected HtmlAnchor BackupObjLink;
        /// <summary>
        /// Row holding the backup heading; it is hidden when no backup item was picked.
        /// </summary>
        protected HtmlTableRow BackupTitle;

        protected override void OnWizardLoad()
        {
            if (!IsPagePostBack)
            {
                // Looks up the type's display expression and fetches it aliased as Name, so the
                // link text below works for whatever type the selected object has.
                String nameProperty = SPSDataEngineSchemaReader.TypeGetMetaInfo(UserData.SelectObjects[0].TypeId, "DisplayExpression");
                SPSFragment objectFragment = ObjectBroker.GetFragment(SPSDataEngineSchemaReader.ClassGetIDFromName(SPSDataEngineSchemaReader.TypeGetNameFromID(UserData.SelectObjects[0].TypeId)),
                    UserData.SelectObjects[0].ObjectId, string.Format("{0} as Name", nameProperty));

                // The CASE branches take availability columns from SPSArticleClassBase when TypeID
                // equals the value StartPage keeps as SVCServiceTypeID. For every other type they
                // use SPSAssetClassBase.
                FragmentRequestBase req = new FragmentRequestBase(UserData.CustomData.ObjectClassName, ColumnSelectOption.KeysAndConfiguredColumnsOnly,
                        @"ID, T(SPSCommonClassBase).TypeID as TypeID,  T(SPSCommonClassBase).ID as ComID,
                    [Expression-ObjectID] as ObjectID, 
					Case When T(SPSCommonClassBase).TypeID ='4a9f2c6b-fafd-4475-8de0-9ccc62d7d274' THEN T(SPSArticleClassBase).AgreedAvailability ELSE T(SPSAssetClassBase).AgreedAvailability END as Agreed,
                    Case When T(SPSCommonClassBase).TypeID ='4a9f2c6b-fafd-4475-8de0-9ccc62d7d274' THEN T(SPSArticleClassBase).ActualAvailability ELSE T(SPSAssetClassBase).ActualAvailability END as Actual, 
                    Case When T(SPSCommonClassBase).TypeID ='4a9f2c6b-fafd-4475-8de0-9ccc62d7d274' THEN T(SPSArticleClassBase).CurrentAvailability.DisplayString ELSE T(SPSAssetClassBase).CurrentAvailability.DisplayString END as Current");
                
                // Both picked fragments are read in one query; when no backup was picked, the
                // second ID in the list is Guid.Empty.
                req.Where = String.Format("[ID] in ('{0}', '{1}')", UserData.CustomData.DependentFragementID, UserData.CustomData.BackupFragmentID);
                req.Load();

                DataRowCollection rows = req.DataSet.Tables[req.SelectTableName].Rows;
                foreach (DataRow row in rows)
                {
                    Guid frID = (Guid)row["ID"];
                    Guid typeID = (Guid)row["TypeID"];
                    Guid objectID = (Guid)row["ObjectID"];
                    Guid comID = (Guid)row["ComID"];

                    // The two checks are separate, not else-if, so a row whose ID equals both
                    // fragment IDs fills the dependent and the backup values alike. The common ID
                    // stored here, not the fragment ID, is what FillFragment writes to
                    // DependentObject.
                    if (frID.Equals(UserData.CustomData.DependentFragementID))
                    {
                        DependentObjLink.HRef = "javascript:OpenDialogFromWizard('" + objectID.ToString() + "', '" + typeID.ToString() + "')";
                        UserData.CustomData.DependentCommonID = comID;
                        // Agreed and Actual fall back to 0 when the column holds no number.
                        UserData.CustomData.DependencyAgreed = ConvertHelper.ParseDecimal(row["Agreed"], 0);
                        UserData.CustomData.DependencyActual = ConvertHelper.ParseDecimal(row["Actual"], 0);
                        UserData.CustomData.DependencyCurrent = ConvertHelper.ParseString(row["Current"]);
                    }

                    if (frID.Equals(UserData.CustomData.BackupFragmentID))
                    {
                        BackupObjLink.HRef = "javascript:OpenDialogFromWizard('" + objectID.ToString() + "', '" + typeID.ToString() + "')";
                        UserData.CustomData.BackupCommonID = comID;
                    }
                }

                // A missing fragment leaves the link text empty instead of throwing.
                CurrentObjLink.InnerText = (objectFragment != null) ? objectFragment["Name"].ToString() : "";
                CurrentObjLink.HRef = "javascript:OpenDialogFromWizard('" + UserData.SelectObjects[0].ObjectId.ToString() + "', '" + UserData.SelectObjects[0].TypeId.ToString() + "')";
                
                DependentObjLink.InnerText = UserData.CustomData.DependentObjectName;
                BackupObjLink.InnerText= UserData.CustomData.BackupObjectName;
                BackupTitle.Visible = UserData.CustomData.BackupFragmentID != Guid.Empty;
            }

            base.OnWizardLoad();
        }

        protected override void OnComplete()
        {
            // The session object must still exist; without it the method throws before any
            // fragment is created or changed.
            SPSObject spsObject = ObjectWriter.Instance.GetSessionObject(UserData.CustomData.ObjectSessionID,
                10000);
            if (spsObject == null)
            {
                throw new ArgumentNullException("spsObject");
            }

            try
            {
                // An empty FragmentId means a new dependency, so a row is created and added.
                // Otherwise the existing row with that ID is filled in place and no second row is
                // added.
                if (UserData.SelectObjects[0].FragmentId == Guid.Empty)
                {
                    DataRow dependency = spsObject.CreateFragment("SPSObjectClassDependency");
                    FillFragment(dependency);
                    spsObject.AddFragment("SPSObjectClassDependency", dependency);
                }
                else
                {
                    DataRow dependency = spsObject["SPSObjectClassDependency", UserData.SelectObjects[0].FragmentId];
                    FillFragment(dependency);
                }
            }
            finally
            {
                // Runs even when FillFragment throws, so the session obtained above is released on
                // every path through the try.
                ObjectWriter.Instance.ReleaseSession(UserData.CustomData.ObjectSessionID);
            }

            RegisterReturnValueScript("DontReloadSpsObject");
        }

        /// <summary>
        /// Copies the collected wizard values into a dependency row. The nine display columns are
        /// added only when Dependency_Type is missing, so a table has either all of them or none;
        /// adding a column whose name already exists throws.
        /// </summary>
        private void FillFragment(DataRow assignment)
        {
            if (!assignment.Table.Columns.Contains("Dependency_Type"))
            {
                assignment.Table.Columns.Add("DependencyID", typeof(Guid));
                assignment.Table.Columns.Add("Dependency_Type", typeof(string));
                assignment.Table.Columns.Add("Dependency_Type_Title", typeof(string));
                assignment.Table.Columns.Add("Dependency_Name", typeof(string));
                assignment.Table.Columns.Add("Dependency_Agreed", typeof(decimal));
                assignment.Table.Columns.Add("Dependency_Actual", typeof(decimal));
                assignment.Table.Columns.Add("Dependency_Current", typeof(string));
                assignment.Table.Columns.Add("Dependency", typeof(int));
                assignment.Table.Columns.Add("Backup_Name", typeof(string));
            }

            // DependencyID mirrors the row's own ID.
            assignment["DependencyID"] = assignment["ID"];
            assignment["Dependency_Name"] = UserData.CustomData.DependentObjectName;
            assignment["Backup_Name"] = UserData.CustomData.BackupObjectName;
            assignment["Dependency_Type"] = UserData.CustomData.ObjectTitle;
            // The chosen dependency type goes both to the Dependency display column and, below, to
            // Type.
            assignment["Dependency"] = UserData.CustomData.DependencyType;
            assignment["Dependency_Current"] = UserData.CustomData.DependencyCurrent;
            assignment["Dependency_Type_Title"] = UserData.CustomData.DependencyTypeTitle;
            assignment["Dependency_Agreed"] = UserData.CustomData.DependencyAgreed;
            assignment["Dependency_Actual"] = UserData.CustomData.DependencyActual;

            assignment["Type"] = UserData.CustomData.DependencyType;

            // A missing backup is stored as DBNull rather than Guid.Empty. StartPage reads it back
            // through ParseGuid with a Guid.Empty default.
            if (UserData.CustomData.BackupCommonID != Guid.Empty)
            {
                assignment["BackupObject"] = UserData.CustomData.BackupCommonID;
            }
            else
            {
                assignment["BackupObject"] = DBNull.Value;
            }

            // DependentObject and BackupObject hold SPSCommonClassBase IDs, which StartPage
            // compares against that class's row["ID"] when a dependency is edited.
            assignment["DependentObject"] = UserData.CustomData.DependentCommonID;

            assignment["Availability"] = UserData.CustomData.Availability;
            assignment["PartiallyAvailability"] = UserData.CustomData.PartialAvailability;
        }

        protected override void OnPreRender(EventArgs e)
        {
            // Called on every render so this last page offers the finish button.
            Wizard.ShowFinishButton();

            base.OnPreRender(e);
        }

        public override bool OnBack()
        {
            // Stores the page state and clears temporary session data before the wizard returns to
            // the previous page.
            CollectPageData();
            ClearTemporarySessionData();
            return base.OnBack();
        }
    }
}
