/*
 * Hosts a multi-step wizard inside a page: it keeps an ordered WizardPageCollection, loads the
 * current page's user control into tdUserControl, and moves between pages when Back, Next, Cancel
 * or Finish is clicked. On every request Page_Load reads UseOverlay, WizardID and UseAsFrame from
 * the query string; on the first request it builds the pages from a stored wizard descriptor when
 * a WizardID is given and picks the start page. On postbacks the pages, current position, overlay
 * flag and UserData come back from view state. Click handlers only record a ButtonCommand; Go acts
 * on it later in OnPreRender by calling the hosted BaseWizardUserControl's hooks and reloading the
 * page control, after which button visibility and captions follow the new position. Hosted pages
 * can steer navigation through SetNextPage and SetPageStatus, which mark pages shown or hidden so
 * that Back and Next skip them.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Ajax;
using Valnonex.Contracts.Platform;
using Valnonex.Services.Client;
using talnerex.SPS.ApplicationController;
using talnerex.SPS.BizLayer;
using talnerex.SPS.Config;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Security;
using talnerex.SPS.Instrumentation;
using talnerex.SPS.Licensing;
using talnerex.SPS.Security;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Resources;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using talnerex.SPS.WebUI.Components.Controls.Wizards.WizardTemplates;

namespace talnerex.SPS.WebUI.Components.Controls.Wizards
{
    public class WizardControl : BaseUserControl
    {
        #region UI objects
	
        protected System.Web.UI.WebControls.Button btnBack;
        protected System.Web.UI.WebControls.Button btnNext;
        protected System.Web.UI.WebControls.Button btnCancel;
        protected SubmitButton btnFinish;
        #endregion
        #region Page properties

        /// <summary>
        /// Kept in view state so it survives postbacks; only the first assignment is stored and
        /// later sets are ignored, and Guid.Empty is returned until one has been made.
        /// </summary>
        public System.Guid DataContextId 
        {
            get 
            {
                if(ViewState["DataContextID"] != null)
                    return (System.Guid) ViewState["DataContextID"];
                else
                    return System.Guid.Empty;
            }
        
            set 
            {
                if(ViewState["DataContextID"] == null)
                    ViewState["DataContextID"] = value;
            }
        }
        
        /// <summary>
        /// Holds a Position value, not a list index; it matches WizardPage.Position and is restored
        /// from view state on postback.
        /// </summary>
        public int 	CurrentPagePosition
        {
            get {return this._currentPagePosition;}
        }
        
        /// <summary>
        /// A UseOverlay query string value overrides whatever was set here during Page_Load, and
        /// the value is handed to the client script in OnPreRender.
        /// </summary>
        public bool	UseOverlay
        {
            get {return this._useOverlay;}
            set {this._useOverlay = value;}
        }

        /// <summary>
        /// Carried across postbacks through view state, so it has to be a value view state can
        /// serialize.
        /// </summary>
        public object UserData 
        {
            get 
            {
                return this.userData;
            }
        
            set 
            {
                this.userData = value;
            }
        }
        
        /// <summary>
        /// Cast of the control loaded by LoadWizPage; every page's user control must derive from
        /// BaseWizardUserControl or this throws InvalidCastException.
        /// </summary>
        protected BaseWizardUserControl CurrentUserControl
        {
            get 
            {
                return (BaseWizardUserControl) currentUserControl;
            }
        }
        
        public SubmitButton FinishButton
        {
            get 
            {
                return this.btnFinish;
            }
        }
        #endregion
        
        #region Public properties

        /// <summary>
        /// Read from the WizardID query string value on every request; SaveViewState does not store
        /// it.
        /// </summary>
        public System.Guid WizardID
        {
            get {return this.wizardID;}
        }
        
        public string	Header1
        {
            get {return this.tdHeader1.InnerText;}
            set {this.tdHeader1.InnerText = value;}
        }
        
        public string	Header2
        {
            get {return this.tdHeader2.InnerText;}
            set {this.tdHeader2.InnerText = value;}
        }
        
        /// <summary>
        /// Stored as a path under /SPS/Images/: setting "wiz.gif" gives Src "/SPS/Images/wiz.gif",
        /// and the getter cuts the prefix off by its length to return "wiz.gif", so Src has to
        /// start with that prefix.
        /// </summary>
        public string	TopIconUrl
        {
            get {return this.imgTopIcon.Src.Substring("/SPS/Images/".Length);}
            set {this.imgTopIcon.Src = "/SPS/Images/" + value;}
        }
        
        /// <summary>
        /// Filled by LoadWizard or by the host before Page_Load, and persisted entry by entry in
        /// SaveViewState.
        /// </summary>
        public WizardPageCollection	Pages
        {
            get {return this.pages;}
        }
        #endregion
        #region UI properties

        protected System.Web.UI.HtmlControls.HtmlTableCell tdUserControl;
        protected System.Web.UI.HtmlControls.HtmlTableCell tdHeader1;
        protected System.Web.UI.HtmlControls.HtmlTableCell tdHeader2;
        protected System.Web.UI.HtmlControls.HtmlTableCell tdError;
        protected System.Web.UI.HtmlControls.HtmlImage imgTopIcon;
        #endregion
        #region Protected fields

        #region UI variables

        private int					_currentPagePosition;
        private bool				_useOverlay;
        private bool _dynamicNavigation;
        #endregion
        #region Node variables

        private System.Web.UI.Control 		currentUserControl;
        #endregion
        #region Wizard variables

        /// <summary>
        /// Set by the button click handlers and read by Go in OnPreRender; without a click it keeps
        /// its default, Store, so Go only calls OnLeave.
        /// </summary>
        public ButtonCommand		buttonCommand;
        private WizardPageCollection pages;
        private object userData;
        #endregion
        #endregion
        #region Private fields

        protected System.Guid wizardID;
        /// <summary>
        /// Comes from the UseAsFrame query string and decides how Cancel and Finish close the
        /// wizard; an unparsable value leaves it false because TryParse writes false on failure.
        /// </summary>
        private bool		_useAsFrame;
        private	WizardContainer _wizardContainer;
        #endregion
        #region Public contructors

        public WizardControl()
        {
            pages = new WizardPageCollection();
        }
        #endregion
        
        #region Public methods
        /// <summary>
        /// Walks the whole parent chain without stopping at the first match, so the outermost
        /// WizardContainer ancestor is the one cached; when there is none it returns null and the
        /// walk is repeated on the next access.
        /// </summary>
        public WizardContainer WizardContainer
        {
            get
            {
                if (_wizardContainer == null)
                {
                    Control ctp = this;

                    while (ctp.Parent != null)
                    {
                        ctp = ctp.Parent;
                        if (ctp is WizardContainer)
                        {
                            _wizardContainer = (WizardContainer) ctp;
                        } 
                    }
                }
                return _wizardContainer;
            }
        }
        #endregion
        #region Public properties

        /// <summary>
        /// When true, Go does not work out previous and next positions itself; the position is
        /// moved by SetNextPage instead.
        /// </summary>
        public bool DynamicNavigation
        {
            get { return _dynamicNavigation; }
            set { _dynamicNavigation = value; }
        }
        #endregion
        #region Event Handlers

        /// <summary>
        /// Runs on every request after view state has been restored, so on postbacks the pages and
        /// position are already in place before LoadWizPage rebuilds the page control.
        /// </summary>
        private void Page_Load(object sender, EventArgs e)
        {
            // Check if overlay is used from querystring and override properties
            try
            {
                if(!string.IsNullOrEmpty(Request.QueryString["UseOverlay"]))
                {
                    _useOverlay = ConvertHelper.ParseBool(Request.QueryString["UseOverlay"], false);
                }
                
                // A malformed GUID throws FormatException, and the catch below hands the request
                // to WizardContainer.TransferError instead of going on.
                if(Request.QueryString["WizardID"] != null)
                {
                    wizardID = new Guid(Request.QueryString["WizardID"]);
                }
            }
            catch(Exception ex)
            {
                WizardContainer.TransferError("Error.Title.InvalidPageRequest","Error.Source.UI","Error.Message.BadUrl",ex);
                return;
            }
            
            if(!string.IsNullOrEmpty(Request.QueryString["UseAsFrame"]))
            {
                bool.TryParse(Request.QueryString["UseAsFrame"], out _useAsFrame);
            }

            try
            {

                // Pages and the start position are set up only on the first request; postbacks
                // rely on LoadViewState for them.
                if (!IsPostBack)
                {
                    if(wizardID != System.Guid.Empty)
                    {
                        LoadWizard();
                    }

                    // A malformed pageId throws and ends in the startup alert below; a well-formed
                    // id that matches no page falls back to position 1, as does an empty
                    // collection.
                    string pageId = Convert.ToString(Request.QueryString["pageId"]);
                    WizardPage startPage;
                    if (String.IsNullOrEmpty(pageId))
                    {
                        //no page specified, use first page
                        startPage = Pages.GetStartPage();
                    }
                    else
                    {
                        startPage = Pages.FromID(new Guid(pageId));
                    }

                    if (startPage != null)
                    {
                        _currentPagePosition = startPage.Position;
                    }
                    else //(startPage == null)
                    {
                        _currentPagePosition = 1;
                    }

                    // This check comes after the position is set, so with no pages the message
                    // appears as a startup alert and LoadWizPage is skipped.
                    if (Pages.Count      == 0) throw new Exception(GetPageString("Text387"));
                }

                this.btnFinish.WaitText = GetPageString("btnFinishWait");

                LoadWizPage();
            }
            catch (Exception ex)
            {
                RegisterStartupAlert(ex);
            }
        }
        
        /// <summary>
        /// The wizard fragment with ID wizardID points, through the Expression-ObjectID and
        /// Expression-TypeID columns of its first row, to a descriptor object whose WizardPages
        /// reference table holds one row per page. Rows are appended to Pages without clearing it
        /// first, and a missing wizard or descriptor throws with a resource message.
        /// </summary>
        protected virtual void LoadWizard()
        {
            SPSFragment wizardFragment = ObjectBroker.GetFragment(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSWizardClassWizard"), wizardID);

            Guid wizardDescriptorID;
            Guid wizardDescriptorTypeID;
            // retrieve CI type and ID of wizard descriptor to locate its definition

            if (wizardFragment != null)
            {
                wizardDescriptorID = (Guid) wizardFragment.FragmentDataSet.Tables["SPSWizardClassWizard"].Rows[0]["Expression-ObjectID"];
                wizardDescriptorTypeID = (Guid) wizardFragment.FragmentDataSet.Tables["SPSWizardClassWizard"].Rows[0]["Expression-TypeID"];
            }
            else
                throw new Exception(GRM.GetString("ErrorMessage57"));

            SPSObject wizardDescriptorObject = ObjectRequest.GetSPSObject(wizardDescriptorTypeID, wizardDescriptorID); // retrieve wizard definition
            if (wizardDescriptorObject == null || wizardDescriptorObject.ID == Guid.Empty) 
                throw new Exception(GRM.GetString("ErrorMessage53")); 

            DataTable dtPages = wizardDescriptorObject.GetRef("SPSWizardClassWizard", "WizardPages"); // retrieve wizard pages

            // TopIcon is optional; when it is DBNull the icon keeps its markup value.
            if (!(wizardDescriptorObject["SPSWizardClassWizard"]["TopIcon"] is DBNull))
            {
                TopIconUrl = wizardDescriptorObject["SPSWizardClassWizard"]["TopIcon"].ToString();
            }
            foreach (DataRow rowPage in dtPages.Rows)
            {
                WizardPage page = new WizardPage();
                
                page.ID = (Guid) rowPage["ID"];
                // Columns are read with ToString, so a DBNull Url, Header1 or Header2 becomes an
                // empty string rather than null, and LoadWizPage will still overwrite the headers
                // with it.
                page.UserControl = rowPage["Url"].ToString();
                
                // Position is required because every lookup and navigation step goes through it.
                if (rowPage["Position"] is DBNull)
                    throw new InvalidOperationException("Position column in wizard page descriptor has not been set.");
                
                page.Position = (int) rowPage["Position"];
                page.Header1 = rowPage["Header1"].ToString();
                page.Header2 = rowPage["Header2"].ToString();
                page.Show = true;
                
                this.Pages.Add(page);
            }
        }
        
        /// <summary>
        /// Restores what SaveViewState wrote; every key is cast without a null check, so both
        /// methods have to keep the same keys. Pages are rebuilt after clearing the collection from
        /// entries Page0 up to Page{PageCount-1}; for example, PageCount 3 reads Page0, Page1 and
        /// Page2.
        /// </summary>
        protected override void LoadViewState(Object savedState)
        {
            // The base call has to run first because it repopulates ViewState, which the lines
            // below read.
            base.LoadViewState(savedState);
            
            this._currentPagePosition = (int) ViewState["CurrentPagePosition"];
            this.userData = ViewState["UserData"];
            this._useOverlay = (bool) ViewState["UseOverlay"];

            this.pages.Clear();
            for (int i=0;i<(int) ViewState["PageCount"];i++)
            {
                this.pages.Add((WizardPage) ViewState[String.Format("Page{0}", i)]);
            }
        }

        /// <summary>
        /// The fields are copied into ViewState before base.SaveViewState, which is the call that
        /// saves the bag; values written after it would be lost. Each WizardPage becomes its own
        /// entry, which works because WizardPage is serializable.
        /// </summary>
        protected override Object SaveViewState()
        {
            this.ViewState["UseOverlay"] = this._useOverlay;
            this.ViewState["CurrentPagePosition"] = this._currentPagePosition;
            this.ViewState["UserData"] = this.userData;
            this.ViewState["PageCount"] = this.pages.Count;
            
            for(int i=0;i<pages.Count;i++)
            {
                this.ViewState[String.Format("Page{0}", i)] = this.pages[i];
            }

            return base.SaveViewState();
        }

        /// <summary>
        /// InitializeComponent hooks up the click handlers and Page_Load before base.OnInit raises
        /// Init.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            //	
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }
		
        /// <summary>
        /// 	Required method for Designer support - do not modify
        ///	the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnBack.Click +=new EventHandler(this.btnBack_Click);
            this.btnNext.Click +=new EventHandler(this.btnNext_Click);
            this.btnFinish.Click +=new EventHandler(this.btnFinish_Click);
            this.btnCancel.Click +=new EventHandler(this.btnCancel_Click);
            this.Load += new EventHandler(this.Page_Load);
        }

        /// <summary>
        /// Store is the first member, so it is the default value of buttonCommand, and Go has no
        /// branch for it.
        /// </summary>
        public enum   ButtonCommand {Store, Back, Next, Finish, Cancel};
        private	void  btnBack_Click(object sender, EventArgs e)
        {
            buttonCommand = ButtonCommand.Back;
        }
        
        private	void  btnNext_Click(object sender, EventArgs e)
        {
            buttonCommand = ButtonCommand.Next;
        }
        
        private	void  btnCancel_Click(object sender, EventArgs e)
        {
            buttonCommand = ButtonCommand.Cancel;
        }
        
        private	void  btnFinish_Click(object sender, EventArgs e)
        {
            buttonCommand = ButtonCommand.Finish;
        }

        /// <summary>
        /// Loads the user control named by the page at CurrentPagePosition and makes it the only
        /// child of tdUserControl, replacing the previous page's control. It is called in Page_Load
        /// and again in Go after a move, so a page control can be loaded twice in one request.
        /// </summary>
        private void LoadWizPage()
        {
            WizardPage page = Pages.FromPosition(this.CurrentPagePosition);

            currentUserControl = this.LoadControl(page.UserControl);
            tdUserControl.Controls.Clear();
            tdUserControl.Controls.Add(currentUserControl);
            
            // A null header keeps the cell's current text.
            if(page.Header1 != null) this.Header1 = page.Header1; 
            if(page.Header2 != null) this.Header2 = page.Header2;
            page.Show = true;
        }
        
        /// <summary>
        /// OnLeave is always called first on the current page control. OnBack, OnNext and OnFinish
        /// can stop the step by returning false, in which case the position stays the same and the
        /// control is not reloaded.
        /// </summary>
        private	void  Go()
        {
            CurrentUserControl.OnLeave();
            
            if (buttonCommand == ButtonCommand.Back)
            {
                if (CurrentUserControl.OnBack())
                {
                    // At position 1 the position stays the same and the same page is reloaded.
                    if (_currentPagePosition > 1)
                    {
                        // With dynamic navigation SetNextPage has already moved the position, so
                        // it is used as it is.
                        if (!DynamicNavigation)
                        {
                            // Hidden pages are skipped: with pages 1 to 3 and page 2 hidden, going
                            // back from 3 lands on 1.
                            _currentPagePosition = GetPreviousPagePosition(_currentPagePosition);
                        }

                        // -1 is returned when there is no shown page before the current one.
                        if (_currentPagePosition == -1)
                            throw new Exception("Maliscious logic in wizard is trying to navigate beyond borders.");
                    }

                    LoadWizPage();
                }
            }
            else if (buttonCommand == ButtonCommand.Next)
            {
                // OnNext runs before validation, and because of && Page.IsValid is only read when
                // OnNext returns true.
                bool bNextOk = CurrentUserControl.OnNext() && this.Page.IsValid;

                if (!DynamicNavigation)
                {
                    // The next shown page is looked up even when the move is refused, but the
                    // position only changes when both checks passed.
                    WizardPage next = GetNextPageFromPosition(_currentPagePosition);
                    if (bNextOk)
                    {
                        _currentPagePosition = next.Position;
                    }
                }

                if (bNextOk)
                {
                    LoadWizPage();
                }
            }
            else if (buttonCommand == ButtonCommand.Cancel)
            {
                CurrentUserControl.OnCancel();

                // A standalone wizard closes the top window by writing script straight into the
                // response and flushing it; inside a frame a startup script attaches
                // OnWizCancelPageLoaded to the document's readystatechange event instead.
                if (!_useAsFrame)
                {
                    this.Page.Response.Write("<script>");
                    this.Page.Response.Write("top.window.close();");
                    this.Page.Response.Write("</script>");
                    this.Page.Response.Flush();
                }
                else
                {
                    Page.ClientScript.RegisterStartupScript(this.GetType(), "WindowClose", "document.attachEvent('onreadystatechange', OnWizCancelPageLoaded);", true);
                }
            }
            else if (buttonCommand == ButtonCommand.Finish)
            {
                if (CurrentUserControl.OnFinish())
                {
                    // The finally block registers the close script even when reloading the page
                    // control throws; the exception still reaches OnPreRender's catch.
                    try
                    {
                        LoadWizPage();
                    }
                    finally
                    {
                        if (!_useAsFrame)
                        {
                            Page.ClientScript.RegisterStartupScript(GetType(), "WindowClose", "window.top.close();", true);
                        }
                        else
                        {
                            Page.ClientScript.RegisterStartupScript(GetType(), "WindowClose", "document.attachEvent('onreadystatechange', OnWizFinishPageLoaded);", true);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Runs after Go, so it reflects the new position. The page whose position equals
        /// Pages.Count counts as the last one, which holds when positions run from 1 to Count: with
        /// three pages, position 3 shows Finish instead of Next. Both visibilities are set every
        /// time, and positions below 1 leave the Back button's state as it was.
        /// </summary>
        private	void  ChangeButtonState()
        {
            if (_currentPagePosition == this.Pages.Count)
            {
                btnNext.Visible = false;
                btnFinish.Visible = true;
            }
            else
            {
                btnNext.Visible = true;
                btnFinish.Visible = false;
            }
            
            if (_currentPagePosition > 1)
                btnBack.Enabled = true;

            else if (_currentPagePosition == 1)
                btnBack.Enabled = false;
        }

        /// <summary>
        /// A page's own captions take precedence over the resource strings btnBack, btnNext and
        /// btnFinish; the Finish button uses the page's NextCaption when one is set. When no page
        /// is found, the resource strings are used.
        /// </summary>
        private void SetButtonCaptions()
        {
            WizardPage page = Pages.FromPosition(this.CurrentPagePosition);

            this.btnBack.Text	= page != null && !string.IsNullOrEmpty(page.BackCaption) ? page.BackCaption : GetPageString("btnBack");
            this.btnNext.Text	= page != null && !string.IsNullOrEmpty(page.NextCaption) ? page.NextCaption : GetPageString("btnNext");
            this.btnFinish.Text	= page != null && !string.IsNullOrEmpty(page.NextCaption) ? page.NextCaption : GetPageString("btnFinish");
            this.btnCancel.Text	= GetPageString("btnCancel");
        }
        #endregion
        #region Public methodes

        /// <summary>
        /// Marks the target page as shown and hides every page strictly between the current
        /// position and the target, in either direction, so the Back and Next searches skip them.
        /// For example, going from 2 to 5 hides pages 3 and 4, and the next Next lands on 5. With
        /// DynamicNavigation the current position is moved to the target first, so both loops are
        /// empty and nothing is hidden.
        /// </summary>
        public void SetNextPage(System.Guid pageID)
        {
            WizardPage newPage = Pages.FromID(pageID);
            newPage.Show = true;
            
            if(DynamicNavigation)
            {
                _currentPagePosition = newPage.Position;
            }

            if(newPage.Position > _currentPagePosition)
            {
                for(int i=_currentPagePosition+1; i <newPage.Position;i++)
                {
                    WizardPage page = Pages.FromPosition(i);
                    // Page is missing, maybe already shown
                    if(page != null)
                        page.Show = false;
                }
            }
            else if (newPage.Position < _currentPagePosition)
            {
                for(int i=newPage.Position +1; i <_currentPagePosition;i++)
                {
                    WizardPage page = Pages.FromPosition(i);
                    // Page is missing, maybe already shown
                    if(page != null)
                        page.Show = false;
                }
            }
        }

        /// <summary>
        /// Steps down recursively from position-1 past gaps and hidden pages and returns the
        /// position of the first shown page. From position 1 with no page at 0 it recurses with 0,
        /// and since 0 is not above 0 it returns -1.
        /// </summary>
        private int GetPreviousPagePosition(int position)
        {
            WizardPage p = Pages.FromPosition(position-1);
            
            if ((p == null && position > 0) || (p != null && p.Show == false))
            {
                return GetPreviousPagePosition(position - 1);
            }

            return p == null ? -1 : p.Position;
        }

        /// <summary>
        /// Steps up past gaps and hidden pages and returns the first shown page after position.
        /// Gaps are skipped only while the argument is at most 100, so from the last page the
        /// search looks as far as position 102 and then returns null.
        /// </summary>
        private WizardPage GetNextPageFromPosition(int position)
        {
            WizardPage p = this.Pages.FromPosition(position+1);
            
            if ((p == null && position <= 100) || (p != null && p.Show == false))
            {
                return GetNextPageFromPosition(position + 1);
            }

            return p;
        }

        /// <summary>
        /// Lets a hosted page hide or re-show another page for the Back/Next skipping; pageID has
        /// to belong to a page in Pages.
        /// </summary>
        public	void SetPageStatus(Guid pageID, bool allowDisplay)
        {
            WizardPage page = Pages.FromID(pageID);
            page.Show = allowDisplay;
        }

        /// <summary>
        /// ChangeButtonState sets both buttons again in OnPreRender, so this only lasts when it is
        /// called after that has run.
        /// </summary>
        public	void ShowFinishButton()
        {
            btnFinish.Visible = true;
            btnNext.Visible = false;
        }
        
        public	void DisplayError(string errorMessage)
        {
            RegisterStartupAlert(errorMessage);
        }
        #endregion

        #region OnPreRender

        /// <summary>
        /// The click events have already run by now, so Go sees the recorded command. The scripts
        /// are registered before Go, any exception becomes a startup alert, and base.OnPreRender
        /// always runs.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            try
            {
                // useOverlay reaches the script as lowercase "true" or "false".
                RegisterScriptFile("/SPS/Controls/Wizards/WizardControl.js", false, new[] {"useOverlay", "confirmationCancel"}, new[] {_useOverlay.ToString().ToLower(), GetPageString("ConfirmationCancel")});

                // Colons in UniqueID are replaced with underscores before the value is written as
                // a client variable.
                this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "WizardControlUniqueID", String.Format("<script lang=\"jscript\">var WizardControlUniqueID = \"{0}\";</script>", this.UniqueID.Replace(":", "_")));
                Go();
                this.ChangeButtonState();

                SetButtonCaptions();
            }
            catch(Exception ex)
            {
                RegisterStartupAlert(ex);
            }
            finally
            {
                base.OnPreRender(e);
            }
        }
        #endregion
    }
}
