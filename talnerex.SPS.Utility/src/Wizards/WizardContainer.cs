/*
 * Shows a sequence of wizard pages inside a form, one at a time: a navigation map lists the pages,
 * the body panel holds the current one, a header shows its title and description, and a bottom row
 * holds Help, Back, Next/Finish and Cancel. The first page loads in the Load handler, or in
 * InitializePages when the map arrives after Load. The Next and Back handlers first ask the
 * current page whether it may be left, then raise a cancellable event, then move through the map's
 * visible items. Finish and Cancel close the parent form instead. After every page load,
 * ValidateButtons rebuilds the button states and captions from the current item, which is the
 * state all handlers share.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using talnerex.SPS.Instrumentation.Exceptions;
using talnerex.SPS.Utility.Wizards.Resources;
using Valnonex.Resources;

namespace talnerex.SPS.Utility.Wizards
{
  [ToolboxItem(true)]
  [ToolboxBitmap(typeof(ResourceLocator), "WizardToolbox.bmp")]
  public class WizardContainer : UserControl
  {
    /// <summary>
    /// Supplies the error texts (NoPages, NoNextPage, NoPreviousPage, ErrorTitle) and the default
    /// button captions.
    /// </summary>
    private static readonly ResHelper _res = GRM.GetHelper(typeof(WizardContainer));

    private Image _headerImage;
    private bool _enableHelp;

    /// <summary>
    /// The page being shown. It is null until the first LoadControl, and the button handlers check
    /// it before touching the page.
    /// </summary>
    NavigationItem _curItem;
    NavigationMap _pagesMap;
    /// <summary>
    /// Written only by ValidateButtons. It decides whether the shared Next button acts as Finish.
    /// </summary>
    bool _isFinishPage = false;
    /// <summary>
    /// Lets InitializePages tell whether the Load handler has already run and missed loading the
    /// first page.
    /// </summary>
    bool _isLoaded = false;

    const string _propCategory = "Wizard";
    const string _eventsCategory = "Wizard";

    private Button btnHelp;
    private Button btnCancel;
    private Button btnBack;
    private Button btnNext;
    private Label lblFrame;
    private Panel pnlHeader;
    private Label lblDescription;
    private Label lblTitle;
    private PictureBox imgHeader;
    private Panel pnlBody;
    private Panel pnlBottom;
    private IContainer components = null;

    /// <summary>
    /// InitializeComponent must run first, because InitializeView sets the image of a PictureBox
    /// created there.
    /// </summary>
    public WizardContainer()
    {
      InitializeComponent();
      InitializeView();
    }

    private void InitializeView()
    {
      Dock = DockStyle.Fill;
      imgHeader.Image = ResourceLocator.GetHeaderImage();
    }

    #region Events

    /// <summary>
    /// Raised only after the current page's OnLeave(true) has agreed. Setting Cancel in the event
    /// args keeps the wizard on the current page.
    /// </summary>
    [Category(_eventsCategory)]
    [Browsable(true)]
    [Description("Occurs when 'Next' button is clicked (just after current page 'OnNext' method).")]
    public event ButtonClickedEventHandler Next;

    [Category(_eventsCategory)]
    [Browsable(true)]
    [Description("Occurs when 'Back' button is clicked (just after current page 'OnBack' method).")]
    public event ButtonClickedEventHandler Back;

    /// <summary>
    /// Replaces Next on the last visible page. The form is closed only if no handler sets Cancel.
    /// </summary>
    [Category(_eventsCategory)]
    [Browsable(true)]
    [Description("Occurs when 'Finish' button is clicked (just after current page 'OnNext' method). " +
      "If you don't cancel this event then wizard form will be closed.")]
    public event ButtonClickedEventHandler Finish;

    [Category(_eventsCategory)]
    [Browsable(true)]
    [Description("Occurs when 'Cancel' button is clicked. If you don't cancel this event then wizard form will be closed.")]
    public event ButtonClickedEventHandler Cancel;

    /// <summary>
    /// Help cannot be cancelled. It receives the current item, which is null before any page loads.
    /// </summary>
    [Category(_eventsCategory)]
    [Browsable(true)]
    [Description("Occurs when 'Help' button is clicked.")]
    public event HelpClickedEventHandler Help;

    /// <summary>
    /// Raised at the end of each page load, after the page's own load call and focus. An exception
    /// thrown by a handler counts as a failed load, so Next stays disabled for that page.
    /// </summary>
    [Category(_eventsCategory)]
    [Browsable(true)]
    [Description("Occurs when page start loading")]
    public event EventHandler<EventArgs<NavigationItem>> NextPageLoad;

    #endregion

    #region Properties

    [Category(_propCategory)]
    [Browsable(true)]
    [DefaultValue(null)]
    [Description("Custom image for wizard title")]
    public Image HeaderImage
    {
      get { return _headerImage; }
      set
      {
        _headerImage = value;
        // A null image is ignored and the current header image stays, initially the one set in
        // InitializeView.
        if (_headerImage != null && imgHeader != null)
        {
          imgHeader.Image = _headerImage;
        }
      }
    }

    [Category(_propCategory)]
    [Browsable(true)]
    [DefaultValue(false)]
    [Description("Specifies whether Help button is enabled for this wizard.")]
    public bool EnableHelp
    {
      get { return _enableHelp; }
      set { _enableHelp = value; }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// The container does not call this itself; the host form passes itself in once, usually right
    /// after creating the container.
    /// </summary>
    public void ApplyWizardStyle(Form targetForm)
    {
      // Enter activates Next, or Finish on the last page.
      targetForm.AcceptButton = btnNext;
      // Without a control box the form is closed only through Cancel or Finish.
      targetForm.ControlBox = false;
      targetForm.FormBorderStyle = FormBorderStyle.FixedDialog;
      targetForm.StartPosition = FormStartPosition.CenterScreen;
      targetForm.Icon = ResourceLocator.GetWizardIcon();
    }

    /// <summary>
    /// A null array gives an empty map, so loading the first page then fails with NoPages.
    /// </summary>
    public void InitializePages(Type[] controlTypes)
    {
      NavigationMap pagesMap = new NavigationMap();
      if (controlTypes != null)
      {
        foreach (Type type in controlTypes)
        {
          // Each page is keyed by its type's full name.
          pagesMap.AddItem(type, type.FullName);
        }
      }

      InitializePages(pagesMap);
    }

    public void InitializePages(NavigationMap pagesMap)
    {
      // At design time no pages are created, and InitializePages throws here.
      if (DesignMode)
        throw new Exception("You can't call method 'InitializePages' in design time!");

      // The map can be set only once; a null map becomes an empty one, which fails with "NoPages"
      // when the first page is loaded.
      if (_pagesMap != null)
        throw new Exception("You can call method 'InitializePages' only once!");

      _pagesMap = (pagesMap == null) ? new NavigationMap() : pagesMap;

      // If Load has not run yet, the map is only stored here, and WizardContainer_Load loads the
      // first page later.
      if (_isLoaded)
      {
        LoadFirstItem();
      }
    }

    #endregion

    #region Properties

    public NavigationMap PagesMap
    {
      get { return _pagesMap; }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// The state set here lasts only until the next page load, when ValidateButtons sets Next, Back
    /// and Help again. Cancel is not touched by ValidateButtons, so a change to it persists.
    /// </summary>
    public void SetButtonState(WizardButtons wizardButton, bool isEnabled)
    {
      Button btn = null;

      switch (wizardButton)
      {
        case WizardButtons.Next:
          btn = this.btnNext;
          break;
        case WizardButtons.Back:
          btn = this.btnBack;
          break;
        // Next and Finish share one button, so either value toggles the same control. Any page
        // load resets this through ValidateButtons.
        case WizardButtons.Finish:
          btn = this.btnNext;
          break;
        case WizardButtons.Cancel:
          btn = this.btnCancel;
          break;
        case WizardButtons.Help:
          btn = this.btnHelp;
          break;
      }
      btn.Enabled = isEnabled;
    }

    #endregion

    #region Non-public methods

    private void OnNextPageLoad(NavigationItem navigationItem)
    {
      if (NextPageLoad != null)
      {
        NextPageLoad(this, new EventArgs<NavigationItem>(navigationItem));
      }
    }

    #endregion

    #region Event Handlers

    private void WizardContainer_Load(object sender, EventArgs e)
    {
      try
      {
        // Set before the design-mode check, so InitializePages called after Load loads the first
        // page at once instead of waiting.
        _isLoaded = true;

        // The designer gets no cleared labels and no page loading, only the flag set above.
        if (DesignMode)
          return;
        
        lblTitle.Text = "";
        lblDescription.Text = "";
        // No page is current yet, so both buttons end up disabled and every button shows its
        // default caption.
        ValidateButtons(true, true);

        if (_pagesMap != null)
        {
          LoadFirstItem();
        }
      }
      catch (Exception ex)
      {
        ShowError(ex);
      }
    }

    private void btnNext_Click(object sender, EventArgs e)
    {
      try
      {
        // Before any page has loaded, Next does nothing.
        if (_curItem == null || _curItem.ControlPage == null)
          return;

        // Allow current page to validate
        if (!_curItem.ControlPage.OnLeave(true))
          return;

        // The finish path never looks at the map; it relies on the flag computed when this page
        // loaded.
        if (_isFinishPage)
        {
          if (Finish != null)
          {
            ButtonClickedEventArgs args = new ButtonClickedEventArgs(_curItem);
            Finish(this, args);
            if (args.Cancel)
              return;
          }
          CloseForm();
        }
        else
        {
          if (Next != null)
          {
            ButtonClickedEventArgs args = new ButtonClickedEventArgs(_curItem);
            Next(this, args);
            if (args.Cancel)
              return;
          }

          // The search runs forward from the current index and skips hidden items. If nothing
          // follows, the ValidationException is shown by ShowError and the current page stays.
          NavigationItem nextItem = _pagesMap.GetNextVisibleItem(_curItem.Index, true);
          if (nextItem == null)
            throw new ValidationException(_res.GetTypeString("NoNextPage"));

          LoadControl(nextItem, true);
        }
      }
      catch (Exception ex)
      {
        ShowError(ex);
      }
    }

    private void btnBack_Click(object sender, EventArgs e)
    {
      try
      {
        if (_curItem == null)
          return;

        // Allow current page to validate
        if (_curItem.ControlPage != null)
        {
          // Unlike Next, Back still works when the current item has no page; the leave call gets
          // false to tell the page it is going backwards.
          if (!_curItem.ControlPage.OnLeave(false))
            return;
        }

        if (Back != null)
        {
          ButtonClickedEventArgs args = new ButtonClickedEventArgs(_curItem);
          Back(this, args);
          if (args.Cancel)
            return;
        }

        // This is the backward search from the current index. Finding no earlier visible page is
        // reported as an error rather than ignored.
        NavigationItem prevItem = _pagesMap.GetNextVisibleItem(_curItem.Index, false);
        if (prevItem == null)
          throw new ValidationException(_res.GetTypeString("NoPreviousPage"));

        LoadControl(prevItem, true);
      }
      catch (Exception ex)
      {
        ShowError(ex);
      }
    }

    /// <summary>
    /// Cancel goes straight to closing the parent form when no handler sets Cancel in the event
    /// args.
    /// </summary>
    private void btnCancel_Click(object sender, EventArgs e)
    {
      try
      {
        // Cancel skips page validation; the event is raised even before any page has loaded, with
        // a null current item.
        if (Cancel != null)
        {
          ButtonClickedEventArgs args = new ButtonClickedEventArgs(_curItem);
          Cancel(this, args);
          if (args.Cancel)
            return;
        }

        CloseForm();
      }
      catch (Exception ex)
      {
        ShowError(ex);
      }
    }

    private void btnHelp_Click(object sender, EventArgs e)
    {
      try
      {
        if (Help != null)
        {
          Help(this, new HelpClickedEventArgs(_curItem));
        }
      }
      catch (Exception ex)
      {
        ShowError(ex);
      }
    }

    #endregion

    #region Private methods

    private void LoadFirstItem()
    {
      // Starting from -1 with forward search yields the first visible page.
      NavigationItem controlItem = _pagesMap.GetNextVisibleItem(-1, true);
      if (controlItem == null)
        throw new ValidationException(_res.GetTypeString("NoPages"));

      LoadControl(controlItem, true);
    }

    /// <summary>
    /// A page instance is created on the first visit to its item, linked back to this container
    /// once, and reused on every later visit, so its entered data survives Back and Next.
    /// </summary>
    private void LoadControl(NavigationItem controlItem, bool isNext)
    {
      bool disableNext = false;
      bool disableBack = false;

      // Create control instance
      if (controlItem.ControlPage == null)
      {
        controlItem.CreateControl();
        controlItem.ControlPage.Wizard = this;
      }

      WizardPage control = controlItem.ControlPage;

      control.Dock = DockStyle.Fill;
      // A page that disables navigation turns off both Next and Back. Cancel and Help are
      // unaffected.
      if (control.DisableNavigation)
      {
        disableNext = true;
        disableBack = true;
      }

      // The previous page is only removed from the panel; its instance stays on its navigation
      // item for later reuse.
      pnlBody.Controls.Clear();

      try
      {
        lblTitle.Text = "";
        lblDescription.Text = "";

        pnlBody.Controls.Add(control);

        // Hiding the header gives the page the whole area above the button row. The labels stay
        // blank from the reset above.
        if (control.HideHeader)
        {
          pnlHeader.Visible = false;
        }
        else
        {
          pnlHeader.Visible = true;
          lblTitle.Text = control.Title;
          lblDescription.Text = control.Description;
        }

        control.PageLoadInternal(isNext);

        control.Focus();

        OnNextPageLoad(controlItem);
      }
      catch
      {
        // A page that threw while loading keeps Back available but never offers Next or Finish;
        // the exception still reaches the caller's ShowError.
        disableNext = true;
        throw;
      }
      finally
      {
        // Runs even when the page failed to load, so the failed page becomes current and the
        // buttons are rebuilt for it rather than left pointing at the previous page.
        _curItem = controlItem;
        ValidateButtons(disableNext, disableBack);
      }
    }

    private void ValidateButtons(bool disableNext, bool disableBack)
    {
      // This branch leaves _isFinishPage as it was, for example false when Load runs before any
      // page exists.
      if (_curItem == null || _curItem.ControlPage == null)
      {
        btnNext.Enabled = false;
      }
      else
      {
        btnNext.Enabled = !disableNext;
        NavigationItem nextItem = _pagesMap.GetNextVisibleItem(_curItem.Index, true);
        // Finish is decided here, at load time, by whether any visible page follows; btnNext_Click
        // reads this flag rather than looking again.
        _isFinishPage = (nextItem == null);
      }

      // Back is enabled only when a visible page exists before the current index. On the first
      // page, a search from index 0 backward finds none, so Back is off.
      if (_curItem == null || disableBack)
      {
        btnBack.Enabled = false;
      }
      else
      {
        NavigationItem prevItem = _pagesMap.GetNextVisibleItem(_curItem.Index, false);
        btnBack.Enabled = (prevItem != null);
      }
      // EnableHelp takes effect only here, on the next page load, not when the property is set.
      btnHelp.Enabled = _enableHelp;

      // Captions are recomputed on every load, so a page can rename buttons just for itself; Next
      // shows the Finish caption on the last page.
      this.btnBack.Text = GetButtonCaption(WizardButtons.Back);
      this.btnNext.Text = GetButtonCaption(_isFinishPage ? WizardButtons.Finish : WizardButtons.Next);
      this.btnCancel.Text = GetButtonCaption(WizardButtons.Cancel);
      this.btnHelp.Text = GetButtonCaption(WizardButtons.Help);
    }

    /// <summary>
    /// This assumes the container sits on a form; the wizard does not close itself in any other
    /// way.
    /// </summary>
    private void CloseForm()
    {
      this.ParentForm.Close();
    }

    /// <summary>
    /// The page is asked first, by button kind. Only when no page is current, or the page returns
    /// null or empty, is the resource text used.
    /// </summary>
    private string GetButtonCaption(WizardButtons wizardButton)
    {
      string text = null;
      if (_curItem != null && _curItem.ControlPage != null)
      {
        text = _curItem.ControlPage.GetButtonCaption(wizardButton);
      }

      // A page caption that is null or empty falls back to the resource text for that button.
      if (string.IsNullOrEmpty(text))
      {
        switch (wizardButton)
        {
          case WizardButtons.Next:
            text = _res.GetTypeString("btnNext");
            break;
          case WizardButtons.Back:
            text = _res.GetTypeString("btnBack");
            break;
          case WizardButtons.Finish:
            text = _res.GetTypeString("btnFinish");
            break;
          case WizardButtons.Cancel:
            text = _res.GetTypeString("btnCancel");
            break;
          case WizardButtons.Help:
            text = _res.GetTypeString("btnHelp");
            break;
        }
      }

      return text;
    }

    static internal void ShowError(Exception ex)
    {
      // Shows the full exception text, stack trace included. Every button and Load handler routes
      // its errors here instead of letting them propagate.
      MessageBox.Show(ex.ToString(), _res.GetTypeString("ErrorTitle"));
    }

    #endregion

    #region Component Designer generated code

    /// <summary>
    /// Disposes the designer's component container. Page instances kept on navigation items are not
    /// disposed here.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Builds the layout (header docked at the top, button row at the bottom, body filling the
    /// rest) and wires the button Click handlers and the Load handler.
    /// </summary>
    private void InitializeComponent()
    {
      this.btnHelp = new Button();
      this.btnCancel = new Button();
      this.btnBack = new Button();
      this.btnNext = new Button();
      this.lblFrame = new Label();
      this.pnlHeader = new Panel();
      this.imgHeader = new PictureBox();
      this.lblDescription = new Label();
      this.lblTitle = new Label();
      this.pnlBody = new Panel();
      this.pnlBottom = new Panel();
      this.pnlHeader.SuspendLayout();
      ((ISupportInitialize)(this.imgHeader)).BeginInit();
      this.pnlBottom.SuspendLayout();
      this.SuspendLayout();
      // 
      // btnHelp
      // 
      this.btnHelp.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
      this.btnHelp.Location = new Point(10, 17);
      this.btnHelp.Margin = new Padding(2);
      this.btnHelp.Name = "btnHelp";
      this.btnHelp.Size = new Size(70, 26);
      this.btnHelp.TabIndex = 4;
      this.btnHelp.Text = "&Help";
      this.btnHelp.UseVisualStyleBackColor = true;
      this.btnHelp.Click += new EventHandler(this.btnHelp_Click);
      // 
      // btnCancel
      // 
      this.btnCancel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
      this.btnCancel.DialogResult = DialogResult.None;
      this.btnCancel.Location = new Point(583, 17);
      this.btnCancel.Margin = new Padding(2);
      this.btnCancel.Name = "btnCancel";
      this.btnCancel.Size = new Size(70, 26);
      this.btnCancel.TabIndex = 3;
      this.btnCancel.Text = "&Cancel";
      this.btnCancel.UseVisualStyleBackColor = true;
      this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
      // 
      // btnBack
      // 
      this.btnBack.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
      this.btnBack.Location = new Point(424, 17);
      this.btnBack.Margin = new Padding(2);
      this.btnBack.Name = "btnBack";
      this.btnBack.Size = new Size(70, 26);
      this.btnBack.TabIndex = 2;
      this.btnBack.Text = "< &Back";
      this.btnBack.UseVisualStyleBackColor = true;
      this.btnBack.Click += new EventHandler(this.btnBack_Click);
      // 
      // btnNext
      // 
      this.btnNext.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
      this.btnNext.Location = new Point(494, 17);
      this.btnNext.Margin = new Padding(2);
      this.btnNext.Name = "btnNext";
      this.btnNext.Size = new Size(70, 26);
      this.btnNext.TabIndex = 1;
      this.btnNext.Text = "&Next >";
      this.btnNext.UseVisualStyleBackColor = true;
      this.btnNext.Click += new EventHandler(this.btnNext_Click);
      // 
      // lblFrame
      // 
      this.lblFrame.Anchor = ((AnchorStyles)(((AnchorStyles.Bottom | AnchorStyles.Left) | AnchorStyles.Right)));
      this.lblFrame.BorderStyle = BorderStyle.Fixed3D;
      this.lblFrame.Location = new Point(8, 5);
      this.lblFrame.Margin = new Padding(0);
      this.lblFrame.Name = "lblFrame";
      this.lblFrame.Size = new Size(648, 2);
      this.lblFrame.TabIndex = 5;
      // 
      // pnlHeader
      // 
      this.pnlHeader.BackColor = Color.White;
      this.pnlHeader.Controls.Add(this.imgHeader);
      this.pnlHeader.Controls.Add(this.lblDescription);
      this.pnlHeader.Controls.Add(this.lblTitle);
      this.pnlHeader.Dock = DockStyle.Top;
      this.pnlHeader.Location = new Point(0, 0);
      this.pnlHeader.Margin = new Padding(2);
      this.pnlHeader.Name = "pnlHeader";
      this.pnlHeader.Size = new Size(662, 46);
      this.pnlHeader.TabIndex = 6;
      // 
      // imgHeader
      // 
      this.imgHeader.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
      this.imgHeader.Location = new Point(622, 7);
      this.imgHeader.Margin = new Padding(2);
      this.imgHeader.Name = "imgHeader";
      this.imgHeader.Size = new Size(30, 32);
      this.imgHeader.SizeMode = PictureBoxSizeMode.StretchImage;
      this.imgHeader.TabIndex = 2;
      this.imgHeader.TabStop = false;
      // 
      // lblDescription
      // 
      this.lblDescription.AutoSize = true;
      this.lblDescription.Location = new Point(22, 26);
      this.lblDescription.Margin = new Padding(2, 0, 2, 0);
      this.lblDescription.Name = "lblDescription";
      this.lblDescription.Size = new Size(132, 13);
      this.lblDescription.TabIndex = 1;
      this.lblDescription.Text = "Description of wizard page";
      // 
      // lblTitle
      // 
      this.lblTitle.AutoSize = true;
      this.lblTitle.Font = new Font("Microsoft Sans Serif", 7.8F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(204)));
      this.lblTitle.Location = new Point(7, 7);
      this.lblTitle.Margin = new Padding(2, 0, 2, 0);
      this.lblTitle.Name = "lblTitle";
      this.lblTitle.Size = new Size(108, 13);
      this.lblTitle.TabIndex = 0;
      this.lblTitle.Text = "Wizard Page Title";
      // 
      // pnlBody
      // 
      this.pnlBody.Dock = DockStyle.Fill;
      this.pnlBody.Location = new Point(0, 46);
      this.pnlBody.Margin = new Padding(2);
      this.pnlBody.Name = "pnlBody";
      this.pnlBody.Size = new Size(662, 369);
      this.pnlBody.TabIndex = 0;
      // 
      // pnlBottom
      // 
      this.pnlBottom.Controls.Add(this.btnBack);
      this.pnlBottom.Controls.Add(this.lblFrame);
      this.pnlBottom.Controls.Add(this.btnNext);
      this.pnlBottom.Controls.Add(this.btnHelp);
      this.pnlBottom.Controls.Add(this.btnCancel);
      this.pnlBottom.Dock = DockStyle.Bottom;
      this.pnlBottom.Location = new Point(0, 415);
      this.pnlBottom.Margin = new Padding(2);
      this.pnlBottom.Name = "pnlBottom";
      this.pnlBottom.Size = new Size(662, 54);
      this.pnlBottom.TabIndex = 7;
      // 
      // WizardContainer
      // 
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.Controls.Add(this.pnlBody);
      this.Controls.Add(this.pnlHeader);
      this.Controls.Add(this.pnlBottom);
      this.Margin = new Padding(2);
      this.Name = "WizardContainer";
      this.Size = new Size(662, 469);
      this.Load += new EventHandler(this.WizardContainer_Load);
      this.pnlHeader.ResumeLayout(false);
      this.pnlHeader.PerformLayout();
      ((ISupportInitialize)(this.imgHeader)).EndInit();
      this.pnlBottom.ResumeLayout(false);
      this.ResumeLayout(false);
    }

    #endregion
  }
}
