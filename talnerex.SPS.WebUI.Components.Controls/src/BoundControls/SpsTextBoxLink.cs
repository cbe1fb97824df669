/*
 * Binds one reference attribute of the container's SPS object to a text box with a browse popup,
 * and copies values from the referenced object into other controls as "related defaults".
 * InitReferenceData looks the attribute up in the schema, works out the display expression and the
 * referenced class, and on a first load may apply the defaults. GetReferencedFragmentRow then
 * loads the referenced object with that expression under the alias Expr_<ID>, which
 * GetDisplayColumnName hands back to the base class. When the user picks or clears the reference,
 * OnReferencedObjectChanged updates the data object and calls UpdateRelatedDefaults, which writes
 * the values into controls found by ID or by class and attribute anywhere on the page. The
 * ViewState flag FirstLoad and the per-request field _referenceChangedThisPostback control whether
 * OnPreRender applies the defaults again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Web.UI;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls.DateChooser;


namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
    /// <summary>
    /// SPS bound control for editing a reference attribute.
    /// </summary>
    [ParseChildren(true, "RelatedDefaultValues")]
    public class SpsTextBoxLink : TextBoxLink, ISPSAttributeControl, IMandatoryControl
    {
        /// <summary>
        /// Filled by the page parser because of ParseChildren(true, "RelatedDefaultValues"). Every
        /// item must be a DefaultValue: UpdateRelatedDefaults copies the list with
        /// ToArray(typeof(DefaultValue)), which throws InvalidCastException for any other element
        /// type.
        /// </summary>
        private readonly ArrayList _relatedDefaultValues = new ArrayList();
        private string _newObjectType;
        private bool _allowCreateNew;
        private RelatedDefaultValuesMode _relatedDefaultValuesMode;
        /// <summary>
        /// Not kept in ViewState, so it starts false on each request. OnReferencedObjectChanged
        /// sets it so that OnPreRender does not apply the related defaults a second time in the
        /// same postback.
        /// </summary>
        private bool _referenceChangedThisPostback;
        private string _objectTypeName;
        private string _objectClassName;
        private string _objectAttributeName;
        /// <summary>
        /// Set by InitReferenceData only when DisplayAttribute is given. In that case
        /// GetReferencedFragmentRow uses it in place of DisplayExpression.
        /// </summary>
        private string _displayAttributeExpression;
        private bool _isMandatory;

        #region properties

        /// <summary>
        /// Like the other SPS properties here, this is held in a plain field, not ViewState, so a
        /// value set from code lasts only for the current request.
        /// </summary>
        [System.ComponentModel.Browsable(true), System.ComponentModel.Category("SPS Data Source"), System.ComponentModel.Description("The object type within the SPS database that is to be bound to the control.")]
        public string SpsType
        {
            get
            {
                return _objectTypeName;
            }
            set
            {
                _objectTypeName = value;
            }
        }

        [System.ComponentModel.Browsable(true), System.ComponentModel.Category("SPS Data Source"), System.ComponentModel.Description("The object type within the SPS database that is to be created in the browse dialog.")]
        public string NewObjectType
        {
            get
            {
                return _newObjectType;
            }
            set
            {
                _newObjectType = value;
            }
        }

        [System.ComponentModel.Browsable(true), System.ComponentModel.Category("SPS Data Source"), System.ComponentModel.Description("Show the 'New' button in the browse dialog.")]
        [System.ComponentModel.TypeConverter(typeof(bool))]
        public bool AllowCreateNew
        {
            get
            {
                return _allowCreateNew;
            }
            set
            {
                _allowCreateNew = value;
            }
        }

        [System.ComponentModel.Browsable(true), System.ComponentModel.Category("SPS Data Source"), System.ComponentModel.Description("The object class that contains the attribute to be bound to the control.")]
        public string SpsClass
        {
            get
            {
                return _objectClassName;
            }
            set
            {
                _objectClassName = value;
            }
        }

        [System.ComponentModel.Browsable(true), System.ComponentModel.Category("SPS Data Source"), System.ComponentModel.Description("The attribute to be bound to the control.")]
        public string SpsAttribute
        {
            get
            {
                return _objectAttributeName;
            }
            set
            {
                _objectAttributeName = value;
            }
        }

        /// <summary>
        /// Validity is not stored on the control; it is worked out by SPSObjectBoundValidator on
        /// each read.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return SPSObjectBoundValidator.IsValid(this);
            }
        }

        /// <summary>
        /// Forwards to the base property unchanged and adds designer attributes to it.
        /// </summary>
        [System.ComponentModel.Browsable(true), System.ComponentModel.Category("SPS Link"), System.ComponentModel.Description("The display expression used to present the referenced object.")]
        public new string DisplayExpression
        {
            get
            {
                return base.DisplayExpression;
            }
            set
            {
                base.DisplayExpression = value;
            }
        }

        [System.ComponentModel.Browsable(true), System.ComponentModel.Category("SPS Behavior"), System.ComponentModel.Description("A data index must be used if multiple controls access the same data (Advanced Property).")]
        public ushort DataIndex
        {
            get
            {
                // Defaults to 1 when never set. The value is passed as the index to
                // DataObject.Related in GetReferencedFragmentRow.
                if (ViewState["DataIndex"] == null) return 1;
                else return (ushort)ViewState["DataIndex"];
            }
            set
            {
                // Zero is rejected, so a stored value is always 1 or more.
                if (value == 0)
                    throw new Exception( "Use DataIndex greater than zeor." );

                ViewState["DataIndex"] = value;
            }
        }

        [System.ComponentModel.Browsable(true), System.ComponentModel.Category("SPS Link"), System.ComponentModel.Description("Specifies how related default values will be set.")]
        public RelatedDefaultValuesMode RelatedDefaultValuesMode
        {
            get { return _relatedDefaultValuesMode; }
            set { _relatedDefaultValuesMode = value; }
        }

        public ArrayList RelatedDefaultValues
        {
            get { return _relatedDefaultValues; }
        }

        /// <summary>
        /// Looked up from the bound-controls container on every access and never cached, so it
        /// follows whatever object the container currently holds.
        /// </summary>
        public SPSObject DataObject
        {
            get
            {
                return SPSBoundControlsContainerHelper.GetContainer(this).SpsObject;
            }
        }

        public bool DisableRelatedDefaultsOnLoad
        {
            get
            {
                // The first read stores false through the setter, so the cast below never meets a
                // null.
                if (ViewState["DisableRelatedDefaultsOnLoad"] == null)
                    DisableRelatedDefaultsOnLoad = false;

                return (bool)ViewState["DisableRelatedDefaultsOnLoad"];
            }
            set { ViewState["DisableRelatedDefaultsOnLoad"] = value; }
        }

        #endregion properties

        #region Inits & Loads

        /// <summary>
        /// OnChange is the default mode, and the control starts unbound until InitReferenceData
        /// succeeds.
        /// </summary>
        public SpsTextBoxLink()
        {
            _relatedDefaultValuesMode = RelatedDefaultValuesMode.OnChange;
            IsBound = false;
            _referenceChangedThisPostback = false;
        }

        /// <summary>
        /// Reads as true when the "FL" key is missing. OnPreRender stores false after the first
        /// render, and ViewState carries that to later postbacks, so the first-load defaults run
        /// only once per page.
        /// </summary>
        bool FirstLoad
        {
            get
            {
                return ViewState["FL"] == null || (bool)ViewState["FL"];
            }
            set { ViewState["FL"] = value; }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
        }

        protected override void InitReferenceData()
        {
            // Check if the control can be changed by user.
            ReadOnly |= SPSBoundControlsContainerHelper.GetContainer(this).CheckSecurity(this);

            // Resolves the class by name and then the attribute within it. A null atr means the
            // attribute is not in the class.
            Guid classID = SPSDataEngineSchemaReader.ClassGetIDFromName(_objectClassName);
            SPSReaderAttribute atr;
            atr = SPSDataEngineSchemaReader.ClassAttributeCollection(classID)[_objectAttributeName];

            if (atr == null)
            {
                // ReThrowException returns normally on a BaseWebForm, which only shows an alert.
                // The method then ends with IsBound still false.
                System.Diagnostics.Trace.WriteLine(
                    string.Format("Failed to bind control. CtrlID = {0}, Class = {1}, Attribute = {2}. Cannot find attribute.", ID, SpsClass, SpsAttribute), "BOUNDCONTROL");
                ReThrowException(new Exception(string.Format(Resources.GRM.GetString("ErrorMessage48"), _objectClassName, _objectAttributeName, ID)));
            }
            else
            {
                // DisplayAttribute is set
                if (DisplayAttribute != null)
                {
                    SPSReaderAttribute dispAtr;
                    // DisplayAttribute is looked up on the referenced class, not on the bound
                    // class.
                    dispAtr = SPSDataEngineSchemaReader.ClassAttributeCollection(atr.ReferencedClassID)[DisplayAttribute];
                    if (dispAtr == null)
                    {
                        ReThrowException(new Exception("Attribute spacified in DisplayAttribute not found in referenced class."));
                        // Needed because ReThrowException may return instead of throwing.
                        return; // exit
                    }

                    // For a relation, the expression nests the referenced class's own display
                    // metadata. For example, DisplayAttribute "Owner" becomes "Owner[<Owner class
                    // DisplayExpression>]".
                    if (dispAtr.RelationRole != AttributeRelationRole.NoRelation)
                        // related attribute, must use display epxression setting for related object
                        _displayAttributeExpression = string.Format("{0}[{1}]", DisplayAttribute, SPSDataEngineSchemaReader.ClassGetMetaInfo(dispAtr.ReferencedClassID, "DisplayExpression"));
                    else
                    {
                        // simple attribute, set display attribute expression
                        _displayAttributeExpression = DisplayAttribute;
                    }
                }


                // These are assigned before base.InitReferenceData runs.
                ReferencedClassID = atr.ReferencedClassID;
                ReferencedClassName = atr.ReferencedClassName;


                base.InitReferenceData();

                // Applying defaults during init happens only on the first load and can be turned
                // off with DisableRelatedDefaultsOnLoad.
                if (FirstLoad && !DisableRelatedDefaultsOnLoad)
                    UpdateRelatedDefaults();
                
                IsBound = true;

                SPSBoundControlsHelper.UpdateRequiredState(this, TextBox);
            }
        }

        protected override DataRow GetReferencedFragmentRow()
        {
            // When the class row's TimeStamp is DBNull but the attribute holds a non-empty Guid,
            // the reference is registered with SetRef before the related fragment is requested
            // below.
            if (DataObject[SpsClass]["TimeStamp"] == DBNull.Value && DataObject[SpsClass][SpsAttribute] != DBNull.Value && (Guid)DataObject[SpsClass][SpsAttribute] != Guid.Empty)
            {
                DataObject.SetRef(SpsClass, SpsAttribute, (Guid)DataObject[SpsClass][SpsAttribute]);
            }


            SPSReaderAttribute atr = SPSDataEngineSchemaReader.ClassGetReaderAttribute(SpsClass, SpsAttribute);
            // Only two cases pass this check: an attribute with NoRelation, or a LeftSide
            // attribute whose relation is OneToMany or ZeroOrOneToMany. For example, a RightSide
            // OneToMany attribute throws.
            if (atr.RelationRole != AttributeRelationRole.NoRelation && (!(atr.RelationRole == AttributeRelationRole.LeftSide
                                                                            && (atr.RelationClass == ObjectRelationType.OneToMany
                                                                                || atr.RelationClass == ObjectRelationType.ZeroOrOneToMany))))
            // trying to display or bind something else than an N-1 or 1-1 or 0,1-1 relation
            {
                throw new Exception("Only a N-1, 1-1 or 0/1-1 relation can be displayed or changed using a TextBoxLink. Use a grid instead.");
            }

            FragmentRequestRelated fragReq = DataObject.Related[SpsClass, SpsAttribute, DataIndex];
            // When DisplayAttribute is set, the precomputed expression wins over
            // DisplayExpression. A null or empty result throws.
            string displayExpr = DisplayAttribute != null ? _displayAttributeExpression : DisplayExpression;
            if (string.IsNullOrEmpty(displayExpr))
            {
                throw new Exception("No display expression available. Don't know how to display referenced object.");
            }
            // The expression is aliased per control. For example, ID "lnkOwner" gives the column
            // Expr_lnkOwner, the same name GetDisplayColumnName returns.
            fragReq.Load(ColumnSelectOption.DataListGrid, displayExpr + " AS Expr_" + ID, null, 0, 0);

            // Zero rows returns null, meaning no referenced object. Exactly one row is returned,
            // and more than one throws.
            if (fragReq.DataTable.Rows.Count > 1)
            {
                // relation presented in the client as a N-1 can actually reference more than one object
                throw new Exception("An N-M relation cannot be displayed or changed using a TextBoxLink. Use a grid instead.");
            }
            return fragReq.DataTable.Rows.Count == 1 ? fragReq.DataTable.Rows[0] : null;
        }

        /// <summary>
        /// The name does not depend on refRow; it only has to match the alias built in
        /// GetReferencedFragmentRow.
        /// </summary>
        protected override string GetDisplayColumnName(DataRow refRow)
        {
            return "Expr_" + ID;
        }

        public virtual void UpdateRelatedDefaults()
        {
            // Does nothing when no defaults are declared or no object is referenced
            // (ReferencedFragmentID is Guid.Empty).
            if (RelatedDefaultValues.Count > 0 && ReferencedFragmentID != Guid.Empty)
            {
                var sb = new StringBuilder();
                var defaultValues = (DefaultValue[])RelatedDefaultValues.ToArray(typeof(DefaultValue));
                // The first pass collects only dotted expressions into a comma-separated column
                // list, each aliased by its position in the full list. For example, entries 0
                // "Name" and 1 "Owner.Name" yield "Owner.Name AS Expr_Custom1"; index 0 is
                // skipped, so the alias still matches in the second pass.
                for (int index = 0; index < defaultValues.Length; index++)
                {
                    DefaultValue defVal = defaultValues[index];
                    if (defVal.DisplayExpression != null && defVal.DisplayExpression.Contains(".") && (defVal.DisplayExpression != string.Empty))
                    {
                        if (sb.Length > 0)
                        {
                            sb.Append(",");
                        }
                        sb.Append((defVal.DisplayExpression + " AS Expr_Custom" + Convert.ToString(index)));
                    }
                }

                // Loads the referenced object by class and ID with the OneToM column option plus
                // the custom columns. The list is an empty string when no expression contains a
                // dot.
                var fr = new FragmentRequest(ReferencedClassID,ReferencedFragmentID,ColumnSelectOption.OneToM, sb.ToString());
                fr.Load();

                SPSFragment referencedFragment = fr.SpsFragment;


                for (int index = 0; index < defaultValues.Length; index++)
                {
                    DefaultValue defVal = defaultValues[index];
                    object defaultValueObj = null;

                    // An empty or null expression leaves defaultValueObj null. Text destinations
                    // then receive an empty string, because Convert.ToString of null returns
                    // String.Empty.
                    if (!string.IsNullOrEmpty(defVal.DisplayExpression))
                    {
                        // Dotted expressions are read through their Expr_Custom alias; plain ones
                        // are read as a column of the referenced fragment by name.
                        if ((defVal.DisplayExpression).Contains("."))
                        {
                            defaultValueObj = referencedFragment["Expr_Custom" + Convert.ToString(index)];
                        }
                        else
                        {
                            defaultValueObj = referencedFragment[defVal.DisplayExpression];
                        }

                    }

                    // Set value to destination control
                    if (defVal.DestinationControlID != null)
                    {
                        // The ID target and the class/attribute target are independent. A single
                        // default may feed both.
                        IEnumerable<Control> boundControls = GetDestinationControlsById(defVal.DestinationControlID);
                        SetDefaultValueToDestinationControl(boundControls, defaultValueObj);
                    }

                    // Set value to all bound controls by destination class and attribute
                    if (defVal.DestinationClass != null && defVal.DestinationAttribute != null)
                    {
                        // Only the class/attribute path also writes into the data object; the ID
                        // path changes just the control.
                        DataObject[defVal.DestinationClass][defVal.DestinationAttribute] = defaultValueObj;
                        IEnumerable<Control> boundControls = GetDestinationControlsByClassAndAttribute(defVal.DestinationClass, defVal.DestinationAttribute);
                        SetDefaultValueToDestinationControl(boundControls, defaultValueObj);
                    }
                }
            }
        }

        /// <summary>
        /// FindControl on Parent searches only within that control's naming container. A missing
        /// control throws directly, with no ReThrowException alert.
        /// </summary>
        private IEnumerable<Control> GetDestinationControlsById(string controlId)
        {
            //Get destination control
            Control destinationControl = Parent.FindControl(controlId);
            if (destinationControl == null)
            {
                throw new Exception(String.Format(Resources.GRM.GetString("ErrorMessage49"), controlId));
            }

            return new[] { destinationControl };
        }

        private IEnumerable<Control> GetDestinationControlsByClassAndAttribute(string className, string attributeName)
        {
            var boundControls = new List<Control>();
            // Starts at the Page, so matching bound controls in any container on the page are
            // found.
            TraverseBoundControls(Page, boundControls, className, attributeName);

            return boundControls;
        }

        /// <summary>
        /// On a BaseWebForm the error is shown as a startup alert and execution continues after the
        /// call. On any other page it is thrown.
        /// </summary>
        protected void ReThrowException(Exception ex)
        {
            if (Page is Components.Forms.BaseWebForm)
            {
                (Page as Components.Forms.BaseWebForm).RegisterStartupAlert(ex);
                return;
            }
            throw ex;
        }

        #endregion Inits & Loads End

        /// <summary>
        /// A depth-first walk through the whole subtree that also descends into matches. It
        /// collects every ISPSAttributeControl whose class and attribute are equal by ordinal,
        /// case-sensitive string comparison, and this control itself counts if it matches.
        /// </summary>
        void TraverseBoundControls(Control parent, List<Control> boundControls, string className, string attributeName)
        {
            foreach (Control destCtrl in parent.Controls)
            {
                if (destCtrl == null)
                    continue;

                var siblingAttributeControl = destCtrl as ISPSAttributeControl;
                if (siblingAttributeControl != null)
                {
                    if (siblingAttributeControl.SpsClass == className && siblingAttributeControl.SpsAttribute == attributeName)
                    {
                        boundControls.Add(destCtrl);
                    }
                }

                TraverseBoundControls(destCtrl, boundControls, className, attributeName);
            }
        }

        /// <summary>
        /// The first matching type wins, and control types not listed are silently skipped. Dates
        /// go through ConvertHelper.ParseDateTime, currency editors get the raw object, and
        /// text-like targets get its string form.
        /// </summary>
        private void SetDefaultValueToDestinationControl(IEnumerable<Control> controls, object defaultValueObj)
        {
            
            if (controls == null)
                return;

            foreach (var control in controls)
            {
                if (control == null)
                    continue;

                if (control is SpsTextBox)
                {
                    ((SpsTextBox) control).Text = Convert.ToString(defaultValueObj);
                    continue;
                }

                if (control is System.Web.UI.WebControls.TextBox)
                {
                    ((System.Web.UI.WebControls.TextBox) control).Text = Convert.ToString(defaultValueObj);
                    continue;
                }

                // An empty value leaves a link destination unchanged. A non-empty string that is
                // not a Guid makes the Guid constructor throw FormatException.
                if (control is SpsTextBoxLink &&Convert.ToString(defaultValueObj) != string.Empty)
                {
                    ((SpsTextBoxLink) control).ReferencedFragmentID = new Guid(Convert.ToString(defaultValueObj));
                    continue;
                }

                if (control is SpsDateChooser)
                {
                    ((SpsDateChooser) control).Value = ConvertHelper.ParseDateTime(defaultValueObj);
                    continue;
                }

                if (control is SpsDateTimeChooser)
                {
                    ((SpsDateTimeChooser) control).Value = ConvertHelper.ParseDateTime(defaultValueObj);
                    continue;
                }

                if (control is DateTimeChooser)
                {
                    ((DateTimeChooser)control).Value = ConvertHelper.ParseDateTime(defaultValueObj);
                    continue;
                }

                if (control is SPSCurrencyEditor)
                {
                    ((SPSCurrencyEditor) control).Value = defaultValueObj;
                    continue;
                }

                if (control is CurrencyEditor)
                {
                    ((CurrencyEditor)control).Value = defaultValueObj;
                    continue;
                }

                if (control is SpsDropDown)
                {
                    ((SpsDropDown)control).SelectedValue = Convert.ToString(defaultValueObj);
                    continue;
                }
            }
           
           
        }
        

        /// <summary>
        /// Hande autopostback change event from main control property that actually renders the reference popup.
        /// </summary>
        protected override void OnReferencedObjectChanged(Guid newReferenceID)
        {
            // DataSet constraint checking is switched off before the reference edits below and is
            // not switched back on in this method.
            DataObject.ObjectDataSet.EnforceConstraints = false;
            // A non-empty ID sets the new reference; Guid.Empty means the user cleared it.
            if (newReferenceID != Guid.Empty)
            {
                DataObject.SetRef(SpsClass, SpsAttribute, newReferenceID);
            }
            else
            {
                // When the attribute is a column of the class row, the current ID comes from that
                // column, with Guid.Empty given as the fallback. Otherwise it comes from
                // GetRefSingleID.
                DataRow currentObject = DataObject[_objectClassName];
                // Check whether the attribute exists in the object
                bool attributeExists = (currentObject.Table.Columns.Contains(_objectAttributeName));

                // Check the attribute type
                var currentReferenceID = attributeExists
                                             ? ConvertHelper.ParseGuid(currentObject[_objectAttributeName], Guid.Empty)
                                             : DataObject.GetRefSingleID(_objectClassName, _objectAttributeName);
                //Remove the reference if exists
                if (currentReferenceID != Guid.Empty)
                {
                    // The old link is removed first, and then the column, if present, is set to
                    // DBNull.
                    DataObject.RemoveRef(_objectClassName, _objectAttributeName, currentReferenceID);
                }

                //Set the value to NULL
                if (attributeExists)
                {
                    DataObject[_objectClassName][_objectAttributeName] = DBNull.Value;
                }
                // Clears the cached row so the control shows no referenced object.
                ReferencedRow = null;
            }

            // Defaults are refreshed from the newly chosen object before the flag is set and the
            // base handler runs.
            UpdateRelatedDefaults();
            _referenceChangedThisPostback = true;

            base.OnReferencedObjectChanged(newReferenceID);
        }

        protected override void OnPreRender(EventArgs e)
        {
            // In OnChange mode defaults are refreshed only on the first load, unless disabled or
            // this postback already did it in OnReferencedObjectChanged.
            if (RelatedDefaultValuesMode == RelatedDefaultValuesMode.OnChange
                && FirstLoad && !DisableRelatedDefaultsOnLoad
                && !_referenceChangedThisPostback)
                UpdateRelatedDefaults();

            // Cleared after the check above, so later postbacks skip the first-load defaults both
            // here and in InitReferenceData.
            FirstLoad = false;

            base.OnPreRender(e);

            // Written after base.OnPreRender, so these attributes carry the current SpsAttribute
            // and SpsClass.
            Attributes["AttributeName"] = SpsAttribute;
            Attributes["ClassName"] = SpsClass;
        }

        protected override void InitializeClientAttributes()
        {
            // Builds a name from class and attribute. For example, class "Order" and attribute
            // "Customer" give "g_Order_Customer". It is added before the base attributes are
            // initialized.
            TextBox.Attributes.Add("GlobalVar", string.Format("g_{0}_{1}", SpsClass, SpsAttribute));
            base.InitializeClientAttributes();
        }

        /// <summary>
        /// Stored in a field, not ViewState, so a value set from code holds only for the current
        /// request.
        /// </summary>
        [System.ComponentModel.Browsable(true), System.ComponentModel.DefaultValue(false),System.ComponentModel.Category("Mandatory Behavior"), System.ComponentModel.Description("True if the value is required.")]
        public bool IsMandatory
        {
            get
            {
                return _isMandatory;
            }
            set
            {
                _isMandatory = value;
            }
        }
    }
}
