/*
 * Builds the first page of a decide wizard. It lists the bookings of the order behind the current
 * approval task as a tree, marks the bookings the task covers, and lets the user choose bookings
 * to approve or decline. On wizard load, BindData queries the task's bookings, loads the order's
 * non-declined bookings, derives the relation maps and binds the tree. The row handler then
 * decorates each row from that state. OnPreRender sends the relations and the task booking ids to
 * client script, and the client keeps the chosen ids in two hidden fields that CollectPageData
 * copies into UserData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using talnerex.Portal.Client.Common;
using talnerex.Portal.UI.ExtensioMethods;
using talnerex.Portal.Common;
using talnerex.Portal.Common.Utility;
using talnerex.Portal.WebUI.Controls;
using talnerex.SPS.Contracts.Portal;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.Contracts.Portal.ServiceContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls;
using talnerex.SPS.WebUI.Components.Controls.Attachments;
using talnerex.SPS.WebUI.Components.Controls.Wizards;

namespace talnerex.Portal.WebUI.Wizards.Decide
{
    public class FirstPage : BaseDecidePage
    {
        #region Controls

        /// <summary>
        /// Tree of the order's bookings. Each row is decorated by
        /// BookingsListViewTreeItemDataBound, which OnInit attaches.
        /// </summary>
        protected ListViewTree BookingsListViewTree;
        /// <summary>
        /// Comma-separated booking object ids to approve, edited on the client. BindData prefills
        /// it with every task booking when it is empty, and ParseBookingIDs reads it back.
        /// </summary>
        protected HiddenField ApproveBookingsHidden;
        /// <summary>
        /// Comma-separated booking object ids to decline. CollectPageData passes them to UserData
        /// without checking them against the task.
        /// </summary>
        protected HiddenField DeclineBookingsHidden;
        protected Panel CommentsPanel;

        #endregion

        #region Fields

        /// <summary>
        /// Type id of service bookings, resolved once per page instance and attached to every
        /// booking ObjectLink.
        /// </summary>
        private Guid _bookingTypeId = SPSDataEngineSchemaReader.TypeGetIDFromName("SVCServiceBookingType");

        /// <summary>
        /// Relation maps keyed by booking object id, where each value lists the related booking
        /// ids. They start empty and are replaced in InitBookingRelations. The required map is also
        /// read while rows bind, to show which booking a row is required for.
        /// </summary>
        private Dictionary<Guid, Guid[]> _bookingRequiredRelations = new Dictionary<Guid, Guid[]>();
        private Dictionary<Guid, Guid[]> _bookingAdditionalRelations = new Dictionary<Guid, Guid[]>();
        private Dictionary<Guid, Guid[]> _bookingAdjustmentRelations = new Dictionary<Guid, Guid[]>();
        /// <summary>
        /// Maps each booking object id to its parent's object id, or Guid.Empty for a top-level
        /// booking. BindData fills it from the whole booking tree before InitBookingRelations uses
        /// it.
        /// </summary>
        private Dictionary<Guid, Guid> _bookingsToParent = new Dictionary<Guid, Guid>();

        private string _requiredServicesRelationViewStateKey = "RequiredServicesRelations";

        /// <summary>
        /// Holds one anonymous entry per non-cancelled approval task row, with BookingObjectId,
        /// BookingFragmentId and FirstBookingObjectId, which GetGuidCollection reads by name. It
        /// stays empty unless BindData runs with a non-empty ObjectID. As a plain field it is
        /// rebuilt on every wizard load and is not kept across postbacks.
        /// </summary>
        private IEnumerable<object> _approvalCollectionTaskBookingsId = Enumerable.Empty<object>();

        #endregion

        #region Properties

        public override bool RequiresDataContext
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Flat, comma-joined list of quoted id pairs built by InitBookingRelations. It is kept in
        /// view state so it survives postbacks, and OnPreRender emits it as a client array.
        /// </summary>
        public string RequiredServicesRelations
        {
            get
            {
                return (string)ViewState[_requiredServicesRelationViewStateKey];
            }
            set
            {
                ViewState[_requiredServicesRelationViewStateKey] = value;
            }
        }

        #endregion

        #region Event Handles

        protected override void OnWizardLoad()
        {
            CommentsPanel.GroupingText = GetPageString("Notes");
            //clearing BookingToApprove collection
            if (this.UserData.CustomData.BookingToApprove.Count > 0)
            {
                this.UserData.CustomData.BookingToApprove.Clear();
            }
            // BindData loads the task bookings, builds the relations and binds the tree on every
            // wizard load. Row decoration and the client script in OnPreRender both read the
            // fields it sets.
            BindData();
            base.OnWizardLoad();
        }

        public override bool OnNext()
        {
            
            // The next page depends on the currently checked ids from the hidden field, checked
            // together with the first selected object. A non-empty BookingObjects result from
            // CustomFormData routes to the first fixed page id; otherwise the wizard goes to the
            // second.
            var approveBookings = ParseBookingIDs(ApproveBookingsHidden.Value);
            var additionalForm = CustomFormData.GetAdditionalCustomFormInfo(UserData.SelectObjects[0].ObjectId, approveBookings);
            if (additionalForm.BookingObjects != null && additionalForm.BookingObjects.Length > 0)
                Wizard.SetNextPage(new Guid("587B5F35-5342-E311-7CBE-002556CC0845"));
            else
                Wizard.SetNextPage(new Guid("AB1490BE-0035-45F2-B73A-5443318D818F"));
            return base.OnNext();
        }

        protected override void OnPreRender(EventArgs e)
        {
            // m_requiredServicesRelations is declared only when view state holds a relations
            // string. Its pairs become elements of one flat client array, e.g. 'A', 'B','A', 'C'
            // for booking A related to B and C.
            object requiredServicesRelations = RequiredServicesRelations;
            if (requiredServicesRelations != null)
            {
                Page.ClientScript.RegisterArrayDeclaration("m_requiredServicesRelations", requiredServicesRelations.ToString());
            }

            string clientScriptKey = "DecideFirstPage";
            // The task booking array is registered once per page under this key. Each object id is
            // quoted, so the client gets an array of strings such as var m_approvalTaskBookings =
            // ['id1','id2'];
            if (!Page.ClientScript.IsClientScriptBlockRegistered(clientScriptKey))
            {
                List<string> convertedApprovalBookings = new List<string>();
                // _approvalCollectionTaskBookingsId stays empty when BindData skipped loading
                // because ObjectID is empty.
                List<Guid> approvedTaskBooingsId = GetGuidCollection(_approvalCollectionTaskBookingsId, "BookingObjectId");
                approvedTaskBooingsId.ForEach(bookingId =>
                {
                    convertedApprovalBookings.Add(string.Format("'{0}'", bookingId));
                });

                string clientScriptBlock = string.Format(" var m_approvalTaskBookings = [{0}];", string.Join(",", convertedApprovalBookings.ToArray()));

                Page.ClientScript.RegisterClientScriptBlock(GetType(), clientScriptKey, clientScriptBlock, true);
            }

            // Disable Button for ApproveClip
            var renewButton = Wizard.FindControl("btnNext") as Button;
            // Removes any client onclick the wizard placed on its Next button, so clicking the
            // button posts back without that script.
            if (renewButton != null && !string.IsNullOrEmpty(renewButton.Attributes["onclick"]))
            {
                renewButton.Attributes["onclick"] = "";
            }
            base.OnPreRender(e);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Appends one "'key', 'id'" string per related id. For example, a map {A: [B, C]} adds two
        /// entries. The list is modified in place.
        /// </summary>
        private void AppendBookingRelation(Dictionary<Guid, Guid[]> bookingRelation, ref List<string> relations)
        {
            foreach (var bookingPair in bookingRelation)
            {
                foreach (var id in bookingPair.Value)
                {
                    relations.Add(string.Format("'{0}', '{1}'", bookingPair.Key, id));
                }
            }
        }

        /// <summary>
        /// Builds the four relation maps for the order and stores them as one string in
        /// RequiredServicesRelations. It needs _approvalCollectionTaskBookingsId and
        /// _bookingsToParent to be set by BindData first.
        /// </summary>
        private void InitBookingRelations(Guid orderId, Guid orderRecipient)
        {
            string whereCondition = string.Format("Order = '{0}'", orderId);
            // When the task has no bookings, the condition 1=2 is passed to the required and
            // additional relation builders instead of the order filter. The adjustment relations
            // are built from the order id either way.
            string tasksWhereCondition = _approvalCollectionTaskBookingsId.Any() ? whereCondition : "1=2";
            _bookingRequiredRelations = OrderHelper.BuildRequiredBookingsRelations(tasksWhereCondition, orderRecipient, true, false);
            _bookingAdditionalRelations = OrderHelper.BuildAdditonalBookingsRelations(tasksWhereCondition, true);
            _bookingAdjustmentRelations = OrderHelper.BuildAdjustmentBookingsRelations(orderId, true);


            // Groups each booking under its parent when that parent is also in the loaded,
            // non-declined tree. For example, B and C with parent A give {A: [B, C]}. A child
            // whose parent was declined and filtered out gets no entry.
            var bookingsAdditionRelations = new Dictionary<Guid, Guid[]>();
            if (_bookingsToParent != null)
            {
                foreach (var pair in _bookingsToParent)
                {
                    if (pair.Value != Guid.Empty && _bookingsToParent.ContainsKey(pair.Value))
                    {
                        Guid[] currentBookings = null;
                        if (!bookingsAdditionRelations.TryGetValue(pair.Value, out currentBookings))
                        {
                            currentBookings = new Guid[0];
                        }

                        // Arrays are fixed-size, so the list is copied and extended without
                        // duplicates. It is then written back by removing and re-adding the key.
                        var newBookings = new List<Guid>(currentBookings);
                        if (!newBookings.Contains(pair.Key))
                        {
                            newBookings.Add(pair.Key);
                        }

                        bookingsAdditionRelations.Remove(pair.Value);
                        bookingsAdditionRelations.Add(pair.Value, newBookings.ToArray());
                    }
                }
            }

            // When all four maps are empty, the view state value is left unchanged. It then keeps
            // what an earlier load stored, or stays null so no client array is declared.
            if ((_bookingRequiredRelations.Count > 0) || (bookingsAdditionRelations.Count > 0) || (_bookingAdditionalRelations.Count > 0) || _bookingAdjustmentRelations.Count > 0)
            {
                var relations = new List<string>();
                AppendBookingRelation(_bookingRequiredRelations, ref relations);
                AppendBookingRelation(bookingsAdditionRelations, ref relations);
                AppendBookingRelation(_bookingAdditionalRelations, ref relations);
                AppendBookingRelation(_bookingAdjustmentRelations, ref relations);
                // Pairs appear in this order: required, parent-child, additional, adjustment.
                RequiredServicesRelations = string.Join(",", relations.ToArray());
            }
        }

        /// <summary>
        /// When ObjectID is empty, everything except the hidden-field default is skipped, leaving
        /// the tree unbound and all relation maps empty.
        /// </summary>
        private void BindData()
        {
            if (this.ObjectID != Guid.Empty)
            {
                Guid orderId;
                Guid orderRecipient;
                // Task bookings are loaded first because the order id and recipient come from the
                // same query. InitBookingRelations also checks whether any task bookings exist.
                _approvalCollectionTaskBookingsId = GetApprovalTaskBookings(out orderId, out orderRecipient);
                List<ServiceBookingInfo> allBookings = GetService<ISelfServiceOrder>().GetOrderBookingsInfo(orderId);
                //remove all declined bookings
                allBookings = allBookings.Where(item => item.ApprovalStatus != BookingApprovalStatus.Declined).ToList();
                // The same hierarchical collection is walked for the parent map and bound to the
                // tree. Row callbacks and GetBookingsInfoFromListViewDataSource therefore see the
                // same bookings.
                ServiceBookingInfoCollection bookingCollection = new ServiceBookingInfoCollection(allBookings);

                _bookingsToParent = GetBookingToParentFromCollection(bookingCollection);

                // Relations are built before DataBind because the row handler reads
                // _bookingRequiredRelations while binding.
                InitBookingRelations(orderId, orderRecipient);
                BookingsListViewTree.DataSource = bookingCollection;
                BookingsListViewTree.DataBind();
            }
            //fill approve booking ids with all ids if page is loaded first. Required for firefox
            if (string.IsNullOrEmpty(ApproveBookingsHidden.Value))
            {
                List<string> convertedApprovalBookings = new List<string>();
                // On a first load, every task booking's object id is preset as approved, which
                // matches the checked checkboxes the row handler creates. Once the field has a
                // value, it is left as posted.
                List<Guid> approvedTaskBooingsId = GetGuidCollection(_approvalCollectionTaskBookingsId, "BookingObjectId");
                approvedTaskBooingsId.ForEach(bookingId =>
                {
                    convertedApprovalBookings.Add(bookingId.ToString());
                });
                ApproveBookingsHidden.Value = string.Join(",", convertedApprovalBookings.ToArray());
            }
        }

        /// <summary>
        /// Approvals keep only ids that belong to this task's bookings; decline ids are taken as
        /// posted.
        /// </summary>
        public override void CollectPageData()
        {
            //approve
            List<Guid> approvalTaskBookingIds = _approvalCollectionTaskBookingsId != null
                ? GetGuidCollection(_approvalCollectionTaskBookingsId, "BookingObjectId")
                : new List<Guid>();
            // For example, a hidden value 'A,B,X' with task bookings A and B gives approve [A, B],
            // and X is dropped.
            UserData.CustomData.BookingToApprove = ParseBookingIDs(ApproveBookingsHidden.Value).Where(approvalTaskBookingIds.Contains).ToList();
            //decline
            UserData.CustomData.BookingToDecline = ParseBookingIDs(DeclineBookingsHidden.Value);
        }

        /// <summary>
        /// Splits on commas and drops empty pieces and any piece ConvertHelper cannot parse, since
        /// its Guid.Empty fallback is skipped. For example, "A,,bad,B" yields [A, B]. Duplicates
        /// are kept, and null or empty input yields an empty list.
        /// </summary>
        private List<Guid> ParseBookingIDs(string bookingIDsString)
        {
            //approval required bookings
            List<Guid> bookingToApproveCollection = new List<Guid>();
            if (!string.IsNullOrEmpty(bookingIDsString))
            {
                string[] bookingToApprove = bookingIDsString.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                foreach (var stringGuid in bookingToApprove)
                {
                    Guid bookingId = bookingId = ConvertHelper.ParseGuid(stringGuid, Guid.Empty);
                    if (bookingId != Guid.Empty)
                    {
                        bookingToApproveCollection.Add(bookingId);
                    }
                }
            }
            return bookingToApproveCollection;
        }

        #endregion

        #region Builder

        protected override void OnInit(EventArgs e)
        {
            // The handler is attached in OnInit so it is in place before BindData triggers
            // DataBind during wizard load.
            BookingsListViewTree.ItemDataBound += BookingsListViewTreeItemDataBound;
            base.OnInit(e);
        }

        /// <summary>
        /// Decorates one tree row with the relation note, the approve checkbox or status styling,
        /// the data attributes read by client script, the booking link, a disabled style and the
        /// expand icon. All controls are looked up inside the row's first child control. Nothing is
        /// added when the row has no data item or no child controls.
        /// </summary>
        private void BookingsListViewTreeItemDataBound(object sender, ListViewItemEventArgs e)
        {
            ListViewDataItem itemData = (ListViewDataItem)e.Item;
            ServiceBookingInfo bookingInfo = (ServiceBookingInfo)itemData?.DataItem;
            if (bookingInfo != null)
            {
                Control container = itemData.Controls.Count > 0 ? itemData.Controls[0] : null;

                if (container != null)
                {
                    //get required data
                    List<Guid> bookingIdsToApprove = GetGuidCollection(_approvalCollectionTaskBookingsId, "BookingFragmentId");
                    //true if current booking should be approved in this task
                    bool isBookingToApprove = bookingIdsToApprove.Contains(bookingInfo.FragmentID);
                    //true if current booking's parent should be approved in this task
                    bool isParentBookingToApprove = bookingInfo.Parent != null ? bookingIdsToApprove.Contains(bookingInfo.Parent.FragmentID) : false;

                    //insert required service relation
                    var additionalServiceData = container.FindControl("rightCommentsSpan") as HtmlGenericControl;
                    // Collects the fragment ids of the bookings this row is required for, later
                    // written to the RequiredForBookingIDs attribute.
                    List<Guid> bookingRequiredFor = new List<Guid>();
                    if (additionalServiceData != null)
                    {
                        // An additional installation service shows a note linking to its parent.
                        // Any other booking shows notes only when it is top-level: one note for
                        // each required-relation key whose list contains this booking's object id.
                        if (bookingInfo.AdditionalInstallationService)
                        {
                            if (bookingInfo.Parent != null)
                            {
                                var additServicePrefix = GetPageString("BookingIsAdditionalFor");
                                ObjectLink linkControl = GetObjectLinkForBooking(bookingInfo.Parent);
                                additionalServiceData.Controls.Add(new LiteralControl("("));
                                additionalServiceData.Controls.Add(new LiteralControl(additServicePrefix));
                                additionalServiceData.Controls.Add(linkControl);
                                additionalServiceData.Controls.Add(new LiteralControl(")"));
                            }
                        }
                        else
                        {
                            if (bookingInfo.Parent == null && _bookingRequiredRelations != null)
                            {
                                foreach (var kv in _bookingRequiredRelations)
                                {
                                    if (kv.Value != null)
                                    {
                                        List<Guid> collection = new List<Guid>(kv.Value);
                                        if (collection.Contains(bookingInfo.ObjectID))
                                        {
                                            // The key is resolved to a booking by walking the
                                            // bound tree. A key not present in the tree adds no
                                            // note and no id.
                                            ServiceBookingInfo requiredBooking = GetBookingsInfoFromListViewDataSource(kv.Key);
                                            if (requiredBooking != null)
                                            {
                                                var reqForPrefix = GetPageString("BookingIsRequiredFor");
                                                ObjectLink linkControl = GetObjectLinkForBooking(requiredBooking);
                                                bookingRequiredFor.Add(requiredBooking.FragmentID);
                                                additionalServiceData.Controls.Add(new LiteralControl("("));
                                                additionalServiceData.Controls.Add(new LiteralControl(reqForPrefix));
                                                additionalServiceData.Controls.Add(linkControl);
                                                additionalServiceData.Controls.Add(new LiteralControl(")"));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    //adding checkbox
                    var checkboxContainer = container.FindControl("checkboxSpan") as HtmlGenericControl;
                    if (checkboxContainer != null)
                    {
                        // Stays true only for rows without a checkbox whose status is Required or
                        // Pending. The value is written to the ChangeStyleAllowed attribute.
                        bool canChangeCheckboxStyle = true;
                        //child item to approve
                        if (isBookingToApprove && !isParentBookingToApprove)
                        {
                            //ceate approve checkbox
                            var checkbox = new CheckBox
                            {
                                ID = string.Format("BookingCheckbox_{0}", bookingInfo.ObjectID),
                                Checked = true
                            };
                            // A checkbox is added only for a task booking whose parent is not also
                            // a task booking, so when a parent and child are both in the task,
                            // only the parent gets one. The checkbox id embeds the booking object
                            // id, and OnCheckBoxClick is its client handler.
                            checkbox.Attributes["onclick"] = "OnCheckBoxClick(this);";
                            checkboxContainer.Controls.Add(checkbox);

                            //not need to change background
                            canChangeCheckboxStyle = false;
                        }
                        else
                        {
                            //change checkbox style to be aligned with booking container
                            //add css class
                            List<string> checkboxCssClasses = new List<string> { "listViewItemCheckboxRadioSpan" };

                            // A row without a checkbox gets an approve background when its status
                            // is Required or Pending. Otherwise it gets a decline background, and
                            // style changes are turned off.
                            if (bookingInfo.ApprovalStatus == BookingApprovalStatus.Required ||
                                bookingInfo.ApprovalStatus == BookingApprovalStatus.Pending)
                            {
                                checkboxCssClasses.Add("approveBookingBkg");
                            }
                            else
                            {
                                checkboxCssClasses.Add("declineBookingBkg");
                                canChangeCheckboxStyle = false;
                            }
                            checkboxContainer.Attributes.Add("class", string.Join(" ", checkboxCssClasses.ToArray()));
                        }

                        //attrs
                        checkboxContainer.Attributes.Add("RequiredForBookingIDs", String.Join(",", bookingRequiredFor));
                        // These attributes pass booking identity and task membership to the
                        // client. RequiredForBookingIDs is empty when the row has no required-for
                        // notes.
                        checkboxContainer.Attributes.Add("ChangeStyleAllowed", canChangeCheckboxStyle.ToString().ToLower());
                        checkboxContainer.Attributes.Add("IsCheckboxSpan", "true");
                        checkboxContainer.Attributes.Add("BookingObjectID", bookingInfo.ObjectID.ToString());
                        checkboxContainer.Attributes.Add("BookingID", bookingInfo.FragmentID.ToString());
                        checkboxContainer.Attributes.Add("IsRelatedToApprovalTask", isBookingToApprove.ToString().ToLower());
                    }

                    //add booking link
                    var bookingIdSpan = container.FindControl("bookingIdSpan") as HtmlGenericControl;
                    if (bookingIdSpan != null)
                    {
                        ObjectLink link = GetObjectLinkForBooking(bookingInfo);
                        bookingIdSpan.Controls.Add(link);
                    }

                    //change other htm item background if child is not selected to approve
                    if ((bookingInfo.Parent != null || !isBookingToApprove))
                    {
                        // Only the not-in-task case changes anything here, so a booking that is in
                        // the task keeps its normal style.
                        if (!isBookingToApprove)
                        {
                            var bookingContainer = container.FindControl("bookingMainInfoDiv") as HtmlGenericControl;
                            if (bookingContainer != null)
                            {
                                bookingContainer.Attributes.Add("class", "disabledBooking");
                            }
                        }
                        
                    }

                    //add expand icon
                    var expandCollapseImg = container.FindControl("expandCollapseImg") as Image;
                    if (expandCollapseImg != null)
                    {
                        // Rows with child services show the minus icon; rows without children hide
                        // it.
                        if (bookingInfo.ChildServices != null && bookingInfo.ChildServices.Length != 0)
                        {
                            expandCollapseImg.ImageUrl = ResolveUrl("~/Images/tree_minus.png");
                        }
                        else
                        {
                            expandCollapseImg.Visible = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A null booking returns a bare ObjectLink with no object and no text.
        /// </summary>
        private ObjectLink GetObjectLinkForBooking(ServiceBookingInfo bookingInfo)
        {
            ObjectLink link = new ObjectLink();
            if (bookingInfo != null)
            {
                link.ShowObjectsCount = false;
                // The link targets the booking's object id with the service booking type and shows
                // the booking's BookingID as its text.
                link.SelectedObjects.Add(bookingInfo.ObjectID, _bookingTypeId);
                link.ID = string.Format("BookingObjectLink_{0}", bookingInfo.ObjectID);
                link.Text = bookingInfo.BookingID;
            }
            return link;
        }

        /// <summary>
        /// Gets pair booking-parent all bookings should be provided along with its children's and returns pair-value list
        /// </summary>
        /// <param name="bookingsCollection">Enumerable structure with list of bookings</param>
        /// <returns>pair-list booking-parent</returns>
        private Dictionary<Guid, Guid> GetBookingToParentFromCollection(IHierarchicalEnumerable bookingsCollection)
        {
            // Walks the whole tree, so children are included. The first entry for an object id
            // wins, and top-level bookings map to Guid.Empty.
            Dictionary<Guid, Guid> result = new Dictionary<Guid, Guid>();

            PassAllBookingsFromCollection(bookingsCollection, 
                bookingInfo => 
                {
                    if (!result.ContainsKey(bookingInfo.ObjectID))
                    {
                        Guid parentBookingId = bookingInfo.Parent != null ? bookingInfo.Parent.ObjectID : Guid.Empty;
                        result.Add(bookingInfo.ObjectID, parentBookingId);
                    }
                });

            return result;
        }

        private void PassAllBookingsFromCollection(IHierarchicalEnumerable bookingsCollection, Action<ServiceBookingInfo> action)
        {
            PassAllBookings(bookingsCollection, action);

        }

        /// <summary>
        /// Walks the tree depth-first in pre-order: the action runs on a booking before its
        /// children, which are reached through GetHierarchyData. A null collection or null action
        /// is tolerated.
        /// </summary>
        private void PassAllBookings(IHierarchicalEnumerable bookings, Action<ServiceBookingInfo> action)
        {
            if (bookings != null)
            {
                foreach (ServiceBookingInfo bookingInfo in bookings)
                {
                    if (action != null)
                    {
                        action(bookingInfo);
                    }

                    //recursion
                    IHierarchyData hierarchyData = bookings.GetHierarchyData(bookingInfo);
                    if (hierarchyData != null && hierarchyData.HasChildren)
                    {
                        IHierarchicalEnumerable children = hierarchyData.GetChildren();
                        //recursion
                        PassAllBookings(children, action);
                    }
                }
            }
        }

        /// <summary>
        /// Walks the bound data source and returns the last booking with this object id. It returns
        /// null when nothing matches or when the source is not hierarchical.
        /// </summary>
        private ServiceBookingInfo GetBookingsInfoFromListViewDataSource(Guid bookingObjectId)
        {
            ServiceBookingInfo requiredBooking = null;
            PassAllBookingsFromCollection(BookingsListViewTree.DataSource as IHierarchicalEnumerable,
                bookingInfo =>
                {
                    if (bookingInfo.ObjectID == bookingObjectId)
                    {
                        requiredBooking = bookingInfo;
                    }
                });
            return requiredBooking;
        }

        /// <summary>
        /// Returns one entry per approval task row for the current object, excluding tasks in the
        /// Cancelled state. The order id and recipient come from the first row whose OrderId is a
        /// Guid. Both stay Guid.Empty when ObjectID is empty or no row has a Guid OrderId.
        /// </summary>
        private IEnumerable<object> GetApprovalTaskBookings(out Guid orderId, out Guid orderRecipient)
        {
            List<object> approvalCollectionTaskBookingsId = new List<object>();

            orderId = Guid.Empty;
            orderRecipient = Guid.Empty;
            if (this.ObjectID != Guid.Empty)
            {
                // TopParentBooking holds the highest ParentBooking that is set, up to four levels
                // up, because COALESCE tries the longest chain first.
                FragmentRequestBase fragmentRequest = new FragmentRequestBase("SchemaRelation-SVCApprovalTaskClassBase2SVCServiceBookingClassBase", ColumnSelectOption.ExplicitOnly,
                    @"ApprovalTasks as BookingID, ApprovalTasks.UsedInTypeSVCServiceBookingType as BookingObjectID,
					Bookings.Order as OrderId,
					Bookings.Order.RequestFor as OrderRecipient, 
					COALESCE(ApprovalTasks.ParentBooking.ParentBooking.ParentBooking.ParentBooking,
					ApprovalTasks.ParentBooking.ParentBooking.ParentBooking,
					ApprovalTasks.ParentBooking.ParentBooking,
					ApprovalTasks.ParentBooking) as TopParentBooking");
                fragmentRequest.Where = string.Format(@"Bookings.[Expression-ObjectID] = '{0}'
AND
ApprovalTasks.T(SPSCommonClassBase).State <> {1}", ObjectID, (int)talnerex.SPS.Contracts.Portal.DataContracts.enumTaskState.Cancelled);
                fragmentRequest.Load();
                foreach (System.Data.DataRow dr in fragmentRequest.DataSet.Tables[0].Rows)
                {
                    if (orderId == Guid.Empty && dr["OrderId"] is Guid)
                    {
                        orderId = (Guid)dr["OrderId"];
                        orderRecipient = ConvertHelper.ParseGuid(dr["OrderRecipient"], Guid.Empty);
                    }
                    // Missing or unparsable columns become Guid.Empty. The BookingID column is
                    // stored as BookingFragmentId, and BookingObjectID as BookingObjectId.
                    var bookingId = ConvertHelper.ParseGuid(dr["BookingID"], Guid.Empty);
                    var bookingObjectId = ConvertHelper.ParseGuid(dr["BookingObjectID"], Guid.Empty);
                    var firstBooking = ConvertHelper.ParseGuid(dr["TopParentBooking"], Guid.Empty);
                    approvalCollectionTaskBookingsId.Add(new {
                        BookingObjectId = bookingObjectId,
                        BookingFragmentId = bookingId,
                        FirstBookingObjectId = firstBooking
                    });
                }
            }
            return approvalCollectionTaskBookingsId;
        }

        private List<Guid> GetGuidCollection(IEnumerable<object> collection, string property)
        {
            // Reads the named property from each entry, converts it to a string and parses that as
            // a Guid. The property must hold a Guid-formatted value for new Guid to succeed.
            return collection.Select(t => new Guid(t.GetPropertyValue(property).ToString())).ToList();
        }

        #endregion
    }
}
