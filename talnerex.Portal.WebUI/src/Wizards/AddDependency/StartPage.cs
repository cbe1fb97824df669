/*
 * Drives the first step of the add-dependency wizard, where the user picks a kind of item, a
 * required dependent item, an optional backup item, a dependency type and two availability values.
 * On first load it reads the object, fragment and session IDs from the request. When a fragment ID
 * is given, it prefills UserData from the stored dependency row. InitiateTextBoxLinks points both
 * pickers at the class, types and filter for the chosen kind and runs again whenever the kind
 * changes. OnNext validates, copies everything into UserData.CustomData through CollectPageData
 * and moves on to the finish page, which reads those values.
 */
using System;
using System.Data;
using System.Drawing;
using System.Web.UI.WebControls;
using talnerex.SPS.BizLayer.Services.ObjectWriter;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls.DropDownLists;
using talnerex.SPS.WebUI.Components.Controls.Wizards.WizardTemplates;

namespace talnerex.Portal.WebUI.Wizards.AddDependency
{
    public class StartPage : WizardDataPageControl<DependencyInfo>
    {
        /// <summary>
        /// ID of this page. The type ID fields below are compared with TypeID values from
        /// SPSCommonClassBase in PrefillDependencyForEditing. SVCServiceTypeID holds the same value
        /// that FinishPage's query tests to choose article columns.
        /// </summary>
        internal static Guid FirstPageID = new Guid("695c824c-454f-e211-c3ac-c86000c4a56a");
        internal static Guid SPSComputerTypeID = new Guid("ccac642a-5cb9-4728-87db-1a604889ca64");
        internal static Guid SVCServiceTypeID = new Guid("4a9f2c6b-fafd-4475-8de0-9ccc62d7d274");
        internal static Guid PeripheralID = new Guid("8c455985-e539-44a5-a787-a026c205fae4");
        internal static Guid NetworkDeviceID = new Guid("c7e25eaa-f6a9-4609-8879-f103b43cd654");
        internal static Guid MobileTypeID = new Guid("6fde3427-ec80-4436-8553-11ecbdb0ab43");
        internal static Guid SIMTypeID = new Guid("7411e6b2-b802-42a8-bb58-9d85075ddab3");
        internal static Guid WorkplaceTypeID = new Guid("602ff583-fb5a-4a85-bb36-e3d26d3a32dc");
        internal static Guid AssetTypeID = new Guid("1e06506f-2910-4b4c-bed8-e8ce06734759");

        /// <summary>
        /// Picker for the required dependent item; ValidatePageData rejects the page while it
        /// references no fragment.
        /// </summary>
        protected SPS.WebUI.Components.Controls.BoundControls.TextBoxLink NecessaryCIItem;
        /// <summary>
        /// Picker for the optional backup item; every code path here gives it the same class, types
        /// and filter as NecessaryCIItem.
        /// </summary>
        protected SPS.WebUI.Components.Controls.BoundControls.TextBoxLink BackupCI;

        /// <summary>
        /// Its item values are integers that CollectPageData casts to DependentObjectType.
        /// </summary>
        protected DropDownPickupList CITypeList;
        protected DropDownPickupList DependencyType;
        protected DropDownPickupList Availabality;
        protected DropDownPickupList PartialAvailabality;

        protected override void OnPreRender(EventArgs e)
        {
            // A fragment ID in the request means an existing dependency is being edited. Defaults
            // apply only to a new dependency on its first load.
            Guid fragmentID = ConvertHelper.ParseGuid(Request["MultiFragmentModifiedID"], Guid.Empty);
            if (IsWizardFirstLoad && fragmentID == Guid.Empty)
            {
                // Defaults are set by index rather than by value, so they depend on the order of
                // each list's items.
                CITypeList.SelectedIndex = 1;
                DependencyType.SelectedIndex = 6;
                Availabality.SelectedIndex = 4;
                PartialAvailabality.SelectedIndex = 4;
               
                // Same class, types and filter as InitiateTextBoxLinks sets for
                // DependentObjectType.Computer.
                NecessaryCIItem.ReferencedClassName = "SPSComputerClassBase";
                NecessaryCIItem.AllowedTypes = "SPSComputerType";
                NecessaryCIItem.WhereClause = "UsedInTypeSPSComputerType IS NOT NULL";

                BackupCI.ReferencedClassName ="SPSComputerClassBase";
                BackupCI.AllowedTypes = "SPSComputerType";
                BackupCI.WhereClause = "UsedInTypeSPSComputerType IS NOT NULL";

                NecessaryCIItem.DisplayExpression = null;
                BackupCI.DisplayExpression = null;
                NecessaryCIItem.ReInit();
                BackupCI.ReInit();
            }
            else if (!IsPagePostBack)
            {
                // On later loads without postback, the lists are restored from UserData so earlier
                // choices are shown again.
                SetDropdownsFromCustomData();
            }
       
            base.OnPreRender(e);
        }

        protected override void OnInit(EventArgs e)
        {
            // Attached in OnInit so the handler is in place before postback change events are
            // raised.
            CITypeList.SelectedIndexChanged += new EventHandler(CITypeList_SelectedIndexChanged);
            base.OnInit(e);
        }

        protected void CITypeList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Earlier picks belong to the previous kind's class, so both references are cleared
            // before the pickers are repointed.
            NecessaryCIItem.ReferencedFragmentID = Guid.Empty;
            BackupCI.ReferencedFragmentID = Guid.Empty;

            // The list value is parsed as an integer and cast to the enum; a non-numeric value
            // throws.
            InitiateTextBoxLinks((DependentObjectType)int.Parse(CITypeList.SelectedItem.Value));
            NecessaryCIItem.ReInit();
            BackupCI.ReInit();
        }

        protected override void OnWizardLoad()
        {
            if (IsWizardFirstLoad)
            {
                // new Guid throws when either ID is missing or malformed, so the wizard must be
                // opened with both in the request.
                Guid typeID = new Guid(Request["SpsObjectModifiedTypeID"]);
                Guid objectID = new Guid(Request["SpsObjectModifiedID"]);
                Guid fragmentID = ConvertHelper.ParseGuid(Request["MultiFragmentModifiedID"], Guid.Empty);

                // A missing or invalid session ID becomes Guid.Empty.
                UserData.CustomData.ObjectSessionID = ConvertHelper.ParseGuid(Request["ObjectSessionID"], Guid.Empty);
                // This entry becomes SelectObjects[0], which both pages read for the edited
                // object, its fragment and its type.
                UserData.SelectObjects.Add(objectID, fragmentID, typeID);

                if (fragmentID != Guid.Empty)
                {
                    PrefillDependencyForEditing(fragmentID);
                }
            }

            // Repoints the pickers and sets their references from UserData in two cases. One is a
            // load that is neither a postback nor the wizard's first load. The other is the first
            // load of an edit, after the prefill has set ObjectType and both fragment IDs. A new
            // dependency's first load gets its defaults in OnPreRender instead, and postbacks skip
            // this block.
            if (!(IsPagePostBack || IsWizardFirstLoad) || (IsWizardFirstLoad && UserData.SelectObjects[0].FragmentId != Guid.Empty))
            {
                InitiateTextBoxLinks(UserData.CustomData.ObjectType);
                NecessaryCIItem.ReferencedFragmentID = UserData.CustomData.DependentFragementID;
                BackupCI.ReferencedFragmentID = UserData.CustomData.BackupFragmentID;
                NecessaryCIItem.ReInit();
                BackupCI.ReInit();
            }

            // The required picker's box is colored on every load, postbacks included.
            NecessaryCIItem.TextBox.BackColor = Color.FromArgb(255, 255, 205);
            
            base.OnWizardLoad();
        }

        /// <summary>
        /// Gives both pickers one kind's class, allowed types and filter. The filter tests one
        /// UsedInType column per allowed type, so Peripheral ORs five columns for its five types. A
        /// value outside the cases keeps the previous class settings but still clears
        /// DisplayExpression and reinitializes.
        /// </summary>
        private void InitiateTextBoxLinks(DependentObjectType type)
        {
            switch (type)
            {
                case DependentObjectType.Service:
                    NecessaryCIItem.ReferencedClassName = "SPSArticleClassBase";
                    NecessaryCIItem.AllowedTypes = "SPSArticleTypeService";
                    NecessaryCIItem.WhereClause = "UsedInTypeSPSArticleTypeService IS NOT NULL";

                    BackupCI.ReferencedClassName = "SPSArticleClassBase";
                    BackupCI.AllowedTypes = "SPSArticleTypeService";
                    BackupCI.WhereClause = "UsedInTypeSPSArticleTypeService IS NOT NULL";
                    break;
                case DependentObjectType.Computer:
                    NecessaryCIItem.ReferencedClassName = "SPSComputerClassBase";
                    NecessaryCIItem.AllowedTypes = "SPSComputerType";
                    NecessaryCIItem.WhereClause = "UsedInTypeSPSComputerType IS NOT NULL";

                    BackupCI.ReferencedClassName = "SPSComputerClassBase";
                    BackupCI.AllowedTypes = "SPSComputerType";
                    BackupCI.WhereClause = "UsedInTypeSPSComputerType IS NOT NULL";
                    break;
                case DependentObjectType.Peripheral:
                    NecessaryCIItem.ReferencedClassName = "SPSAssetClassBase";
                    NecessaryCIItem.AllowedTypes = "SPSMonitorType,SPSPrinterType,SPSAssetTypeGenericPeripheralDevice,SPSAssetTypeSpecialDevice,SPSPortableStorageType";
                    NecessaryCIItem.WhereClause = "(UsedInTypeSPSMonitorType IS NOT NULL OR UsedInTypeSPSPrinterType IS NOT NULL OR UsedInTypeSPSAssetTypeGenericPeripheralDevice is not null OR UsedInTypeSPSAssetTypeSpecialDevice is not null OR UsedInTypeSPSPortableStorageType is not null)";

                    BackupCI.ReferencedClassName = "SPSAssetClassBase";
                    BackupCI.AllowedTypes = "SPSMonitorType,SPSPrinterType,SPSAssetTypeGenericPeripheralDevice,SPSAssetTypeSpecialDevice,SPSPortableStorageType";
                    BackupCI.WhereClause = "(UsedInTypeSPSMonitorType IS NOT NULL OR UsedInTypeSPSPrinterType IS NOT NULL OR UsedInTypeSPSAssetTypeGenericPeripheralDevice is not null OR UsedInTypeSPSAssetTypeSpecialDevice is not null OR UsedInTypeSPSPortableStorageType is not null)";
                    break; 
                case DependentObjectType.NetworkDevice:
                    NecessaryCIItem.ReferencedClassName = "SPSAssetClassBase";
                    NecessaryCIItem.AllowedTypes = "SPSAssetTypeNetworkDevice";
                    NecessaryCIItem.WhereClause = "UsedInTypeSPSAssetTypeNetworkDevice IS NOT NULL";

                    BackupCI.ReferencedClassName = "SPSAssetClassBase";
                    BackupCI.AllowedTypes = "SPSAssetTypeNetworkDevice";
                    BackupCI.WhereClause = "UsedInTypeSPSAssetTypeNetworkDevice IS NOT NULL";
                    break;
                case DependentObjectType.MobileDevice:
                    NecessaryCIItem.ReferencedClassName = "SPSAssetClassBase";
                    NecessaryCIItem.AllowedTypes = "SPSAssetTypeMobile";
                    NecessaryCIItem.WhereClause = "UsedInTypeSPSAssetTypeMobile IS NOT NULL";

                    BackupCI.ReferencedClassName = "SPSAssetClassBase";
                    BackupCI.AllowedTypes = "SPSAssetTypeMobile";
                    BackupCI.WhereClause = "UsedInTypeSPSAssetTypeMobile IS NOT NULL";
                    break;
                case DependentObjectType.SIMCard:
                    NecessaryCIItem.ReferencedClassName = "SPSAssetClassSIMCard";
                    NecessaryCIItem.AllowedTypes = "SPSAssetTypeSIM";
                    NecessaryCIItem.WhereClause = "UsedInTypeSPSAssetTypeSIM IS NOT NULL";

                    BackupCI.ReferencedClassName = "SPSAssetClassSIMCard";
                    BackupCI.AllowedTypes = "SPSAssetTypeSIM";
                    BackupCI.WhereClause = "UsedInTypeSPSAssetTypeSIM IS NOT NULL";
                    break;
                case DependentObjectType.Workplace:
                    NecessaryCIItem.ReferencedClassName = "ASMWorkplaceClassBase";
                    NecessaryCIItem.AllowedTypes = "ASMWorkplaceType";
                    NecessaryCIItem.WhereClause = "UsedInTypeASMWorkplaceType IS NOT NULL";

                    BackupCI.ReferencedClassName = "ASMWorkplaceClassBase";
                    BackupCI.AllowedTypes = "ASMWorkplaceType";
                    BackupCI.WhereClause = "UsedInTypeASMWorkplaceType IS NOT NULL";
                    break;
                case DependentObjectType.UniversalAsset:
                    NecessaryCIItem.ReferencedClassName = "SPSAssetClassBase";
                    NecessaryCIItem.AllowedTypes = "SPSAssetType";
                    NecessaryCIItem.WhereClause = "UsedInTypeSPSAssetType IS NOT NULL";

                    BackupCI.ReferencedClassName = "SPSAssetClassBase";
                    BackupCI.AllowedTypes = "SPSAssetType";
                    BackupCI.WhereClause = "UsedInTypeSPSAssetType IS NOT NULL";
                    break;
            }

            NecessaryCIItem.DisplayExpression = null;
            BackupCI.DisplayExpression = null;

            NecessaryCIItem.ReInit();
            BackupCI.ReInit();
        }

        /// <summary>
        /// ClearSelection runs first because a DropDownList throws at render when more than one
        /// item is selected. When the value is not found, no item is marked.
        /// </summary>
        private void SetDropDownSelected(DropDownPickupList list, String value)
        {
            list.ClearSelection();
            ListItem item = list.Items.FindByValue(value);
            if (item != null)
            {
                item.Selected = true;
            }
        }

        /// <summary>
        /// The title is chosen from UserData.CustomData.ObjectType, which CollectPageData sets just
        /// before the call. A kind outside the cases yields an empty string.
        /// </summary>
        private String GetTypeTitle(DependentObjectType dependentObjectType)
        {
            String objectTitle = string.Empty;

            switch (UserData.CustomData.ObjectType)
            {
                case DependentObjectType.Service:
                    objectTitle = GetPageString("Service");
                    break;
                case DependentObjectType.Computer:
                    objectTitle = GetPageString("Computer");
                    break;
                case DependentObjectType.Peripheral:
                    objectTitle = GetPageString("Peripheral");
                    break;
                case DependentObjectType.NetworkDevice:
                    objectTitle = GetPageString("NetworkDevice");
                    break;
                case DependentObjectType.MobileDevice:
                    objectTitle = GetPageString("MobileDevice");
                    break;
                case DependentObjectType.SIMCard:
                    objectTitle = GetPageString("SIMCard");
                    break;
                case DependentObjectType.Workplace:
                    objectTitle = GetPageString("Workplace");
                    break;
                case DependentObjectType.UniversalAsset:
                    objectTitle = GetPageString("UniversalAsset");
                    break;
            }

            return objectTitle;
        }

        /// <summary>
        /// Rebuilds UserData for an existing dependency. It opens the session object and reads its
        /// SPSObjectClassDependency row. It then turns the stored common IDs back into the
        /// class-specific fragment IDs the pickers reference, and releases the session at the end.
        /// </summary>
        private void PrefillDependencyForEditing(Guid fragmentId)
        {
            SPSObject spsObject = ObjectWriter.Instance.GetSessionObject(UserData.CustomData.ObjectSessionID,
                10000);
            DataRow data = spsObject["SPSObjectClassDependency", fragmentId];
           
            // The CASE takes the ID from the class that matches each TypeID. Peripheral, network
            // device and mobile types, and any unlisted type, all use SPSAssetClassBase.
            FragmentRequestBase req = new FragmentRequestBase("SPSCommonClassBase",
                ColumnSelectOption.KeysAndConfiguredColumnsOnly, 
                String.Format(@"ID, TypeID, 
												Case When TypeID ='{0}' THEN T(SPSArticleClassBase).ID 
												 When TypeID ='{1}' THEN T(SPSComputerClassBase).ID 
												 When TypeID ='{2}' THEN T(SPSAssetClassBase).ID
												 When TypeID ='{3}' THEN T(SPSAssetClassBase).ID
												 When TypeID ='{4}' THEN T(SPSAssetClassBase).ID
												 When TypeID ='{5}' THEN T(SPSAssetClassSIMCard).ID
												 When TypeID ='{6}' THEN T(ASMWorkplaceClassBase).ID
												                 ELSE T(SPSAssetClassBase).ID END as ObjectFragmentID",
                                                SVCServiceTypeID, SPSComputerTypeID, PeripheralID, 
                                                NetworkDeviceID, MobileTypeID, SIMTypeID, WorkplaceTypeID));

            // A backup stored as DBNull becomes Guid.Empty in the IN list, so the query needs no
            // separate branch for a missing backup.
            req.Where = String.Format("[ID] in ('{0}', '{1}')", data["DependentObject"],  ConvertHelper.ParseGuid(data["BackupObject"], Guid.Empty));
            req.Load();

            foreach (DataRow row in req.DataSet.Tables[req.SelectTableName].Rows)
            {
                // Each row overwrites ObjectType, so with two rows the kind comes from the row
                // read last. UniversalAsset is the fallback for any TypeID not listed.
                Guid typeID = ConvertHelper.ParseGuid(row["TypeID"]);

                if (typeID.Equals(SPSComputerTypeID))
                {
                    UserData.CustomData.ObjectType = DependentObjectType.Computer;
                }
                else if (typeID.Equals(SVCServiceTypeID))
                {
                    UserData.CustomData.ObjectType = DependentObjectType.Service;
                }
                else if (typeID.Equals(PeripheralID))
                {
                    UserData.CustomData.ObjectType = DependentObjectType.Peripheral;
                }
                else if (typeID.Equals(NetworkDeviceID))
                {
                    UserData.CustomData.ObjectType = DependentObjectType.NetworkDevice;
                }
                else if (typeID.Equals(MobileTypeID))
                {
                    UserData.CustomData.ObjectType = DependentObjectType.MobileDevice;
                }
                else if (typeID.Equals(SIMTypeID))
                {
                    UserData.CustomData.ObjectType = DependentObjectType.SIMCard;
                }
                else if (typeID.Equals(WorkplaceTypeID))
                {
                    UserData.CustomData.ObjectType = DependentObjectType.Workplace;
                }
                else
                {
                    UserData.CustomData.ObjectType = DependentObjectType.UniversalAsset;
                }

                Guid commonID = ConvertHelper.ParseGuid(row["ID"]);

                // The two checks are independent, so a row that is both the dependent and the
                // backup object sets both fragment IDs. The cast requires DependentObject to hold
                // a Guid.
                if (((Guid)(data["DependentObject"])).Equals(commonID))
                {
                    UserData.CustomData.DependentFragementID = ConvertHelper.ParseGuid(row["ObjectFragmentID"]);
                }

                if (ConvertHelper.ParseGuid(data["BackupObject"], Guid.Empty).Equals(commonID))
                {
                    UserData.CustomData.BackupFragmentID = ConvertHelper.ParseGuid(row["ObjectFragmentID"]);
                }
            }

            // These ints are later put back into the lists by SetDropdownsFromCustomData.
            UserData.CustomData.DependencyType = ConvertHelper.ParseInt(data["Type"]);
            UserData.CustomData.Availability = ConvertHelper.ParseInt(data["Availability"]);
            UserData.CustomData.PartialAvailability = ConvertHelper.ParseInt(data["PartiallyAvailability"]);

            ObjectWriter.Instance.ReleaseSession(UserData.CustomData.ObjectSessionID);
        }

        /// <summary>
        /// Copies picker and list state into UserData.CustomData for FinishPage. ObjectType is
        /// stored before ObjectTitle because GetTypeTitle reads it.
        /// </summary>
        public override void CollectPageData()
        {
            UserData.CustomData.ObjectType = (DependentObjectType)int.Parse(CITypeList.SelectedValue);
            UserData.CustomData.DependentObjectName = NecessaryCIItem.TextBox.Text;
            UserData.CustomData.DependentFragementID = NecessaryCIItem.ReferencedFragmentID;

            UserData.CustomData.DependencyTypeTitle = DependencyType.SelectedItem.Text;
            UserData.CustomData.DependencyType = ConvertHelper.ParseInt(DependencyType.SelectedValue, 0);

            UserData.CustomData.BackupObjectName = BackupCI.TextBox.Text;
            UserData.CustomData.BackupFragmentID = BackupCI.ReferencedFragmentID;

            UserData.CustomData.Availability = ConvertHelper.ParseInt(Availabality.SelectedValue, 0);
            UserData.CustomData.PartialAvailability = ConvertHelper.ParseInt(PartialAvailabality.SelectedValue, 0);

            // FinishPage queries this class for both picked fragments, so it follows whatever
            // class the pickers were last pointed at.
            UserData.CustomData.ObjectClassName = NecessaryCIItem.ReferencedClassName;

            UserData.CustomData.ObjectTitle = GetTypeTitle(UserData.CustomData.ObjectType);
            
            base.CollectPageData();
        }

        /// <summary>
        /// Data is collected only after validation passes, and the next page is set explicitly to
        /// FinishPage. A false return keeps the user on this page with the alert that
        /// ValidatePageData registered.
        /// </summary>
        public override bool OnNext()
        {
            if (ValidatePageData())
            {
                CollectPageData();

                Wizard.SetNextPage(FinishPage.FinishPageID);

                ClearTemporarySessionData();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only the dependent item is required. The backup may stay empty, and FinishPage then
        /// writes it as DBNull.
        /// </summary>
        public override bool ValidatePageData()
        {
            if (NecessaryCIItem.ReferencedFragmentID == Guid.Empty)
            {
                RegisterStartupAlert(GetPageString("Error.InputTitle"), GetPageString("Error.Dependency"));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Selects by value; the enum is cast to int so it matches the numeric item values that
        /// CollectPageData parses back.
        /// </summary>
        private void SetDropdownsFromCustomData()
        {
            SetDropDownSelected(CITypeList, ((int)UserData.CustomData.ObjectType).ToString());
            SetDropDownSelected(DependencyType, UserData.CustomData.DependencyType.ToString());
            SetDropDownSelected(Availabality, UserData.CustomData.Availability.ToString());
            SetDropDownSelected(PartialAvailabality, UserData.CustomData.PartialAvailability.ToString());
        }
    }
}
