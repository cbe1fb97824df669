/*
 * Builds a multi-select drop-down from a read-only text box, whose custom button opens a div
 * holding a CheckBoxList, and shows the texts of the checked items in the box separated by ';'.
 * OnInit styles the text box and wires the list's events, and CreateChildControls places the box
 * and the div. OnPreRender writes the attributes and scripts that the client side reads, then
 * data-binds the list. That DataBind raises the DataBound handler, which attaches a click handler
 * to every item and emits a startup script listing the checked ones. On postback, a selection
 * change in the list fills SelectedItems and raises DropDownSelectionChanged.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Text;
using Infragistics.WebUI.UltraWebToolbar;
using Infragistics.WebUI.WebDataInput;
using talnerex.SPS.Config;
using talnerex.SPS.WebUI.Components.Logic;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;

namespace talnerex.SPS.WebUI.Components.Controls
{
    public delegate void DropDownSelectionChangedEventHandler(object sender, ListItemCollection selectedItems);

    /// <summary>
    /// Provides DropDownList control with the multiply selection posibility.
    /// DropDownList is based on the base DropDown control 
    /// </summary>
    public class MultiDropDown : CompositeControl
    {
        #region ' Fields'

        /// <summary>
        /// This controls represents base drop-down list input-element
        /// </summary>
        private readonly WebTextEdit _dropDownControl = new WebTextEdit();

        /// <summary>
        /// control forms the list-area under the drop-down element
        /// </summary>
        private HtmlGenericControl _cbListContainer;

        /// <summary>
        /// CheckBoxList control is used for showing a list of items of DropDownList
        /// </summary>
        private readonly CheckBoxList _checkBoxList = new CheckBoxList() { ID = "cbListID" };

        /// <summary>
        /// Selected Items of CheckBoxList or DropDownList should always be stored in DropDownList control
        /// because it is a container of all items (because it can be pre-populated)
        /// </summary>
        private readonly ListItemCollection _selectedItems = new ListItemCollection();

        /// <summary>
        /// The maximum count of rows of checkboxlist control.
        /// As far as checkbox control have a lot of options we should set up the row so not to display 
        /// all the options(by means of scrolling)
        /// </summary>
        private int _checkBoxListRowsMaxCount;

        #endregion //' Fields'

        #region ' Properties '

        public ListItemCollection SelectedItems
        {
            get { return _selectedItems; }
        }

        public ListItemCollection Items
        {
            get
            {
                return _checkBoxList.Items;
            }
        }

        public int CheckBoxListRowsMaxCount
        {
            get { return _checkBoxListRowsMaxCount; }
            set { _checkBoxListRowsMaxCount = value; }
        }
        #endregion //' Properties '

        #region ' Events'

        public event DropDownSelectionChangedEventHandler DropDownSelectionChanged;

        #endregion // ' Events '

        #region ' Event Defenitions'

        protected override void OnInit(EventArgs e)
        {
            // The row limit comes from the configured type-ahead page size, defaulting to 10, and
            // replaces any value set before Init.
            _checkBoxListRowsMaxCount =
                talnerex.SPS.Config.Provider.Settings.
                GetInt("talnerex.SPS.Console-typeAheadPageSize", 10);

            Width = Unit.Percentage(100);
            Height = Unit.Pixel(20);

            _dropDownControl.Width = Unit.Percentage(100);
            _dropDownControl.ID = "DropDownControl";
            _dropDownControl.Text = string.Empty;
            // The box only displays the selection; the list is opened from the custom button
            // through the openDropDownEvent client handler.
            _dropDownControl.ReadOnly = true;

            _dropDownControl.ButtonsAppearance.CustomButtonDisabledImageUrl = "/SPS/_Common/Ig/Images/ig_cmboDownGrayDisabled.png";
            _dropDownControl.ButtonsAppearance.CustomButtonHoverImageUrl = "/SPS/_Common/Ig/Images/ig_cmboDownGray.png";
            _dropDownControl.ButtonsAppearance.CustomButtonImageUrl = "/SPS/_Common/Ig/Images/ig_cmboDownGray.png";
            _dropDownControl.ButtonsAppearance.CustomButtonPressedImageUrl = "/SPS/_Common/Ig/Images/ig_cmboDownGray.png";

            _dropDownControl.ButtonsAppearance.ButtonStyle.Width = Unit.Pixel(17);
            _dropDownControl.ButtonsAppearance.ButtonStyle.CssClass = "BaseDropDownButton";
            _dropDownControl.CssClass = "BaseDropDown";

            _dropDownControl.BorderDetails.Reset();
            _dropDownControl.ButtonsAppearance.CustomButtonDisplay = ButtonDisplay.OnMouseOver;
            _dropDownControl.BorderDetails.WidthRight = Unit.Pixel(0);
            _dropDownControl.BorderDetails.WidthLeft = Unit.Pixel(0);
            _dropDownControl.BorderDetails.WidthTop = Unit.Pixel(0);
            _dropDownControl.BorderDetails.WidthBottom = Unit.Pixel(0);

            // This replaces the BaseDropDownButton class set on the same style above.
            _dropDownControl.ButtonsAppearance.ButtonStyle.CssClass = "TextBoxLinkButton";

            _dropDownControl.ClientSideEvents.CustomButtonPress = "openDropDownEvent";

            #region ' CheckBoxList preparation'

            // SelectedIndexChanged is raised on a postback whose selection changed; DataBound is
            // raised by the DataBind call in OnPreRender.
            _checkBoxList.SelectedIndexChanged += CheckBoxList_SelectedIndexChanged;
            _checkBoxList.DataBound += CheckBoxList_DataBound;

            #endregion ' CheckBoxList preparation'

            Style.Add(HtmlTextWriterStyle.BorderWidth, "0");


            base.OnInit(e);
        }

        /// <summary>
        /// Rebuilds the client state of the list: the text box is reset and refilled with the text
        /// of each selected item followed by ';', and the startup script recreates
        /// checkedBoxesArray for this list's container from scratch.
        /// </summary>
        private void CheckBoxList_DataBound(object sender, EventArgs e)
        {
            _dropDownControl.Text = string.Empty;
            StringBuilder checkedItems = new StringBuilder();
            StringBuilder checkedItemsArrayJSscript = new StringBuilder();

            CheckBoxList current = (CheckBoxList)sender;
            int checkedCount = 0;

            checkedItemsArrayJSscript.Append(string.Format("checkedBoxesArray['{0}'] = new Array();", _cbListContainer.ClientID));

            for (int i = 0; i < current.Items.Count; i++)
            {
                // The id follows the list's own rendering of its inputs as ClientID_index, so with
                // list id X and item 2 whose text is Red and value r, the token passed to
                // checkBoxChanged is X_2:Red:r. Text and value are JavaScript-encoded because they
                // are placed inside single-quoted script literals.
                string curIteamID = current.ClientID + "_" + i.ToString();

                current.Items[i].Attributes.Add("onclick", string.Format("javascript:checkBoxChanged('{0}:{1}:{2}',{3})", curIteamID, current.Items[i].Text.JavaScriptStringEncode(), current.Items[i].Value.JavaScriptStringEncode(), _dropDownControl.ClientID));

                if (current.Items[i].Selected)
                {
                    checkedItems.AppendFormat("{0};", current.Items[i].Text);
                    checkedItemsArrayJSscript.Append(string.Format("checkedBoxesArray['{3}'][checkedBoxesArray['{3}'].length+1] = '{0}:{1}:{2}';", curIteamID, current.Items[i].Text.JavaScriptStringEncode(), current.Items[i].Value.JavaScriptStringEncode(), _cbListContainer.ClientID));
                    checkedCount++;
                }
            }

            // The key includes ClientID so each instance registers its own script; a second
            // registration with the same key in one request is not added again.
            ScriptManager.RegisterStartupScript(this, GetType(), "BaseDropDown" + ClientID, checkedItemsArrayJSscript.ToString(), true);
            _dropDownControl.Text = checkedItems.ToString();

        }

        private void CheckBoxList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A sender that is not a CheckBoxList only clears SelectedItems and raises nothing;
            // otherwise every currently selected item is appended and the event fires with the
            // collection.
            CheckBoxList current = sender as CheckBoxList;
            if (current == null)
            {
                _selectedItems.Clear();
                return;
            }

            foreach (ListItem item in current.Items)
                if (item.Selected) _selectedItems.Add(item);

            OnDropDownSelectionChanged(_selectedItems);


        }

        protected virtual void OnDropDownSelectionChanged(ListItemCollection selectedItems)
        {
            if (DropDownSelectionChanged != null) DropDownSelectionChanged(this, selectedItems);
        }

        protected override void OnPreRender(EventArgs e)
        {


            // Relies on CreateChildControls having run, since _cbListContainer is created there;
            // these attributes tell the client script which div to open.
            _dropDownControl.Attributes.Add("CheckBoxListID", _cbListContainer.ClientID);
            // The rows shown are the smaller of the item count and the limit: 25 items with a
            // limit of 10 give 10, and 4 items give 4.
            _dropDownControl.Attributes.Add("CheckBoxListRows", _checkBoxList.Items.Count > CheckBoxListRowsMaxCount ? CheckBoxListRowsMaxCount.ToString() : _checkBoxList.Items.Count.ToString());

            _cbListContainer.Attributes.Add("onblur", string.Format("javascript:OnBlurEventBaseDropDown('{0}')", _dropDownControl.ClientID));
            Attributes.Add("DropDownCtrl", _dropDownControl.ClientID);

            ScriptHelper.RegisterScriptFile(Page, @"/SPS/Controls/MultiDropDown.js");
            ScriptHelper.RegisterScriptFile(Page, @"/SPS/Controls/GlobalControl.js");
            // Binding here, after the attributes and child controls are in place, fires the
            // DataBound handler, which needs _cbListContainer and the text box ClientID.
            _checkBoxList.DataBind();
            base.OnPreRender(e);
        }


        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            #region ' Creation of the CheckBoxList control container'

            // The div gets the ID cbList and the list inside it keeps cbListID, so both client ids
            // are prefixed by this control's naming context.
            _cbListContainer = new HtmlGenericControl("div") { ID = "cbList" };
            _cbListContainer.Controls.Add(_checkBoxList);
            _cbListContainer.Attributes.Add("class", "DropDownList");
            #endregion ' Creation of the CheckBoxList control container'

            Controls.Add(_dropDownControl);
            Controls.Add(_cbListContainer);
        }

        #endregion //' Event Defenitions'

        #region ' Public Methods'
        public virtual bool ReadOnly
        {
            get
            {
                // ReadOnly is the inverse of the text box's Enabled flag.
                return !_dropDownControl.Enabled;
            }
            set { _dropDownControl.Enabled = !value; }
        }
        /// <summary>
        /// Populates Item collection with the pickup values from the supplied pickup
        /// </summary>
        /// <param name="pickupName">Pickup to gather and show the data from</param>
        /// <param name="filter">f ilter to apply over the fetched data</param>
        /// <param name="sortAttribute">attribute for sorting data if needed</param>
        public void LoadPickupItems(string pickupName, string filter, string sortAttribute)
        {
            // Replaces all items with one item per row of the pickup table, taking the text from
            // DisplayString and the value from Value, in the order Select returns.
            Items.Clear();
            DataTable data = PickupBroker.Instance.GetPickupDataTable(pickupName, filter, sortAttribute);

            foreach (DataRow row in data.Select())
            {
                string pickValue = row["Value"].ToString();

                var item = new ListItem(row["DisplayString"].ToString(), pickValue);
                Items.Add(item);
            }
        }

        #endregion //' Public Methods'
    }
}
