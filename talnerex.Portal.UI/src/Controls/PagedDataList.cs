/*
 * Renders a DataList inside a div with a top pager, the bound items or an empty-list message, and
 * a bottom pager. The top pager holds a found-items caption and page-size links; the bottom pager
 * holds previous, numbered and next page links plus page-size links. Each pager link posts back an
 * "Action=argument" string that RaisePostBackEvent parses to set CurrentPage or PageSize and raise
 * CurrentPageChange, PageSizeChange or ButtonClick. The page number, page size and both captions
 * persist in control state, since OnInit turns view state off. The rows shown are whatever the
 * base DataList bound; CurrentPage, PageSize and DataSourceCount only drive the captions, links
 * and layout.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using talnerex.SPS.Utility;
using talnerex.SPS.Utility.GlobalConfiguration;
using talnerex.SPS.WebUI.Resources;

namespace talnerex.Portal.UI.Controls
{
  /// <summary>
  /// IPostBackEventHandler lets links built with GetPostBackClientHyperlink(this, ...) reach
  /// RaisePostBackEvent.
  /// </summary>
  public class PagedDataList : DataList, IPostBackEventHandler, INamingContainer
  {
    /// <summary>
    /// Each static object is a key into the inherited Events list, one per event, so a handler slot
    /// is stored only when something subscribes.
    /// </summary>
    private static readonly object _currentPageChangeEventKey = new object();
    private static readonly object _pageSizeChangeEventKey = new object();
    private static readonly object _buttonClickEventKey = new object();

    public int[] PageSizes { get { return _pageSizes; } set { _pageSizes = value; } }
    public bool ShowHeaderWhenListIsEmpty { get { return _showHeaderWhenListIsEmpty; } set { _showHeaderWhenListIsEmpty = value; } }
    public string EmptyListMessage { get { return _emptyListMessage; } set { _emptyListMessage = value; } }
    public PagedDataListPagerPosition PagerPosition { get { return _pagerPosition; } set { _pagerPosition = value; } }
    /// <summary>
    /// Zero-based. Page links show it plus one, and the found-items caption multiplies it by
    /// PageSize.
    /// </summary>
    public int CurrentPage { get { return _currentPage; } set { _currentPage = value; } }
    public ITemplate PageSizeTemplate { get { return _pageSizeTemplate; } set { _pageSizeTemplate = value; } }
    public string EmptyListMessageResourceID { get { return _emptyListMessageResourceID; } set { _emptyListMessageResourceID = value; } }
    public string EmptyListImageUrl { get { return _emptyListImageUrl; } set { _emptyListImageUrl = value; } }
    /// <summary>
    /// Starts from the configured grid page size and is replaced by the value from control state on
    /// postback. It does not have to be one of PageSizes.
    /// </summary>
    public int PageSize { get { return _pageSize; } set { _pageSize = value; } }
    /// <summary>
    /// A negative value means the count has not been worked out yet. It is computed lazily only for
    /// a DataTable or a DataRowCollection and cached for that source. Any other source leaves it at -1,
    /// so every "&gt; 0" check treats the list as empty unless the setter supplies a total.
    /// </summary>
    public int DataSourceCount
    {
      get
      {
        // If DataSource has been replaced by another object since the count was cached, the cached
        // count is dropped and worked out again below.
        if(_countedDataSource != null && !ReferenceEquals(_countedDataSource, DataSource))
        {
          _dataSourceCount = -1;
          _countedDataSource = null;
        }
        if(_dataSourceCount < 0)
        {
          if(DataSource is System.Data.DataTable)
          {
            _dataSourceCount = (DataSource as System.Data.DataTable).Rows.Count;
            _countedDataSource = DataSource;
          }
          else if(DataSource is System.Data.DataRowCollection)
          {
            _dataSourceCount = (DataSource as System.Data.DataRowCollection).Count;
            _countedDataSource = DataSource;
          }
        }
        return _dataSourceCount;
      }
      // Clearing the counted source stops the getter's reset check, so a non-negative total set
      // here stays until it is set again. A negative value makes the getter count DataTable or
      // DataRowCollection sources again.
      set { _dataSourceCount = value; _countedDataSource = null; }
    }
    /// <summary>
    /// The format is filled by GenerateFoundItemCellHtml with {0} the total, {1} the first and {2}
    /// the last entry number. A resource is loaded only while no value is set, and the loaded text
    /// is kept in the field.
    /// </summary>
    public string PagerFoundCaptionFormat { get { if(string.IsNullOrEmpty(_pagerFoundCaptionFormat)) { _pagerFoundCaptionFormat = GRM.GetString(typeof(PagedDataList), "FooterTemplate"); } return _pagerFoundCaptionFormat; } set { _pagerFoundCaptionFormat = value; } }
    public string PagerEntriesPerPageCaption { get { if(string.IsNullOrEmpty(_pagerEntriesPerPageCaption)) { _pagerEntriesPerPageCaption = GRM.GetString(typeof(PagedDataList), "EntriesPerPage"); } return _pagerEntriesPerPageCaption; } set { _pagerEntriesPerPageCaption = value; } }

    /// <summary>
    /// Static, so the configuration is read once per application domain when the type is first
    /// used, not once per control.
    /// </summary>
    private static int _defaultPageSize = GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration.GridPageSize;
    private int[] _pageSizes = new[] { 10, 25, 50 };
    private bool _showHeaderWhenListIsEmpty = false;
    private PagedDataListPagerPosition _pagerPosition = PagedDataListPagerPosition.Both;
    private int _currentPage = 0;
    private ITemplate _pageSizeTemplate = null;
    private string _emptyListMessageResourceID = null;
    private string _emptyListImageUrl = null;
    private int _pageSize = _defaultPageSize;
    private int _dataSourceCount = -1;
    private object _countedDataSource = null;
    private string _emptyListMessage;
    private string _pagerFoundCaptionFormat;
    private string _pagerEntriesPerPageCaption;
    /// <summary>
    /// Set in PagedDataList_ItemDataBound and not persisted, so it holds a header only on requests
    /// where DataBind ran. It is used only for the empty-list layout.
    /// </summary>
    private DataListItem _headerDataListItem = null;

    public event EventHandler CurrentPageChange
    {
      add { Events.AddHandler(_currentPageChangeEventKey, value); }
      remove { Events.RemoveHandler(_currentPageChangeEventKey, value); }
    }
    protected virtual void OnCurrentPageChange(EventArgs e)
    {
      EventHandler handler = (EventHandler)Events[_currentPageChangeEventKey];

      if(handler != null)
      {
        handler(this, e);
      }
    }

    public event EventHandler PageSizeChange
    {
      add { Events.AddHandler(_pageSizeChangeEventKey, value); }
      remove { Events.RemoveHandler(_pageSizeChangeEventKey, value); }
    }
    protected virtual void OnPageSizeChange(EventArgs e)
    {
      EventHandler handler = (EventHandler)Events[_pageSizeChangeEventKey];

      if(handler != null)
      {
        handler(this, e);
      }
    }

    public event EventHandler<ButtonClickEventArgs> ButtonClick
    {
      add { Events.AddHandler(_buttonClickEventKey, value); }
      remove { Events.RemoveHandler(_buttonClickEventKey, value); }
    }
    protected virtual void OnButtonClick(ButtonClickEventArgs e)
    {
      EventHandler<ButtonClickEventArgs> handler = (EventHandler<ButtonClickEventArgs>)Events[_buttonClickEventKey];

      if(handler != null)
      {
        handler(this, e);
      }
    }

    /// <summary>
    /// A count of zero sends the list back to the first page before binding. A count of -1 (an
    /// uncounted source) keeps CurrentPage as it is.
    /// </summary>
    public override void DataBind()
    {
      if(DataSourceCount == 0)
      {
        CurrentPage = 0;
      }
      base.DataBind();
    }

    public void RaisePostBackEvent(string eventArgument)
    {
      // Exactly one '=' is expected. Any other number of parts ignores the postback silently, and
      // an unknown action name makes Enum.Parse throw.
      string[] eventInfo = eventArgument.Split("=".ToCharArray());
      if(eventInfo.Length == 2)
      {
        string strPostBackAction = eventInfo[0];
        string strPagerClickArguments = eventInfo[1];
        PostBackAction action = (PostBackAction)Enum.Parse(typeof(PostBackAction), strPostBackAction);
        switch(action)
        {
          case PostBackAction.SetCurrentPage:
          case PostBackAction.SetPageSize:
            DoPagerClickAction(action, strPagerClickArguments);
            break;
          case PostBackAction.ButtonClick:
            // For example "ButtonClick=Delete,42" raises ButtonClick with ButtonName "Delete" and
            // Argument "42". A name or argument that contains a comma gives more than two parts,
            // and no event is raised.
            if(!string.IsNullOrEmpty(strPagerClickArguments))
            {
              string[] args = strPagerClickArguments.Split(",".ToCharArray());
              if(args.Length == 2)
              {
                string buttonName = args[0];
                string argument = args[1];
                ButtonClickEventArgs e = new ButtonClickEventArgs();
                e.ButtonName = buttonName;
                e.Argument = argument;
                OnButtonClick(e);
              }
            }
            break;
        }
      }
    }

    #region private void DoPagerClickAction(PostBackAction action, string pagerClickArguments)
    private void DoPagerClickAction(PostBackAction action, string pagerClickArguments)
    {
      switch(action)
      {
        case PostBackAction.SetCurrentPage:
          // Convert.ToInt32 throws FormatException on a non-numeric argument. The value is not
          // checked against the page count.
          CurrentPage = Convert.ToInt32(pagerClickArguments);
          OnCurrentPageChange(new EventArgs());
          break;
        case PostBackAction.SetPageSize:
          PageSize = Convert.ToInt32(pagerClickArguments);
          // The page is reset before PageSizeChange is raised, so handlers already see page 0. The
          // old page index could lie past the end at the new size.
          CurrentPage = 0;
          OnPageSizeChange(new EventArgs());
          break;
      }
    }
    #endregion
    #region override void OnInit(EventArgs e)
    protected override void OnInit(EventArgs e)
    {
      // The handler is attached before base.OnInit so that a later DataBind records the header
      // item for the empty-list layout.
      this.ItemDataBound += new DataListItemEventHandler(PagedDataList_ItemDataBound);
      base.OnInit(e);
      // Disable view state for better performance using ControlState for internal states.
      EnableViewState = false;
      // We need this to store only control specific variables
      Page.RegisterRequiresControlState(this);
    }

    private void PagedDataList_ItemDataBound(object sender, DataListItemEventArgs e)
    {
      if(e.Item.ItemType == ListItemType.Header)
      {
        _headerDataListItem = e.Item;
      }
    }
    #endregion
    #region override object SaveControlState()
    /// <summary>
    /// LoadControlState unpacks this exact layout: base state, then (page, size), then (found
    /// caption, entries caption). Changing the order here means changing it there too.
    /// </summary>
    protected override object SaveControlState()
    {
      object baseControlState = base.SaveControlState();
      Pair pagerState = new Pair(_currentPage, _pageSize);
      Pair lables = new Pair(_pagerFoundCaptionFormat, _pagerEntriesPerPageCaption);
      return new Triplet(baseControlState, pagerState, lables);
    }
    #endregion
    #region override void LoadControlState(object savedState)
    protected override void LoadControlState(object savedState)
    {
      if(savedState != null)
      {
        Triplet stateContainer = savedState as Triplet;
        if(stateContainer != null)
        {
          object baseControlState = stateContainer.First;
          Pair pagerState = stateContainer.Second as Pair;
          Pair lables = stateContainer.Third as Pair;
          base.LoadControlState(baseControlState);
          // The casts assume the Pair layout written by SaveControlState. Null captions come back
          // as null, and their getters then reload them from resources.
          _currentPage = (int)pagerState.First;
          _pageSize = (int)pagerState.Second;
          _pagerFoundCaptionFormat = (string)lables.First;
          _pagerEntriesPerPageCaption = (string)lables.Second;
        }
      }
    }
    #endregion
    #region override void Render(HtmlTextWriter writer)
    /// <summary>
    /// Replaces the DataList's own rendering entirely. A new wrapper hierarchy is built on each
    /// render, and the child item controls are moved into it.
    /// </summary>
    protected override void Render(HtmlTextWriter writer)
    {
      Control controlHierarchy = CreateControlsHierarchy();
      controlHierarchy.RenderControl(writer);
    }
    #endregion
    #region protected Control CreateControlsHierarchy()
    protected Control CreateControlsHierarchy()
    {
      HtmlGenericControl container = new HtmlGenericControl("div");
      container.Attributes["id"] = this.ClientID;
      container.Attributes["class"] = this.CssClass;
      int defaultHeight = 200;
      // With items the control's own Height is used. Otherwise the div is fixed at 200 pixels so
      // the empty message has room.
      Unit controlHeight = DataSourceCount > 0 ? this.Height : Unit.Pixel(defaultHeight);
      string style = string.Format("width:{0};height:{1};{2}", Width.ToString(), controlHeight.ToString(), Style.Value);
      container.Attributes["style"] = style;

      if(DataSourceCount > 0)
        GenerateTopPager(container);

      Table contentTable = new Table();
      contentTable.CellPadding = this.CellPadding;
      contentTable.CellSpacing = this.CellSpacing;
      contentTable.Width = this.Width;
      // Content table
      TableRow contentRow = new TableRow();
      contentTable.Rows.Add(contentRow);
      TableCell contentCell = new TableCell();
      contentRow.Cells.Add(contentCell);

      // Content
      if(DataSourceCount > 0)
      {
        // The children are copied into an array first because adding a control to another parent
        // removes it from this Controls collection. Enumerating Controls directly would change it
        // during the loop.
        Control[] controls = new Control[Controls.Count];
        Controls.CopyTo(controls, 0);
        foreach(Control c in controls)
        {
          contentCell.Controls.Add(c);
        }
      }
      else
      {
        // With neither a message nor a resource ID, the empty list renders as a blank content cell
        // with no pagers.
        if(!string.IsNullOrEmpty(EmptyListMessageResourceID)
          || !string.IsNullOrEmpty(EmptyListMessage)) // Paint empty content message
        {
          contentTable.Height = this.Height;
          contentCell.Attributes.Add("style", "text-align:center;");

          HtmlTable emptyListContainer = new HtmlTable();
          emptyListContainer.Attributes.Add("class", "pagedDataListEmptyContentMainTable");

          // The recorded header item is moved out of this control's tree into the empty-list
          // table, so the column headings still appear above the message.
          if(ShowHeaderWhenListIsEmpty && _headerDataListItem != null)
          {
            HtmlTableRow headerRow = new HtmlTableRow();
            emptyListContainer.Rows.Add(headerRow);
            HtmlTableCell headerCell = new HtmlTableCell();
            headerRow.Cells.Add(headerCell);
            headerCell.Controls.Add(_headerDataListItem);
          }
          // Container
          HtmlTableRow emptyListContainerRow = new HtmlTableRow();
          emptyListContainer.Rows.Add(emptyListContainerRow);
          HtmlTableCell emptyListContainerCell = new HtmlTableCell();
          emptyListContainerCell.Attributes["class"] = "pagedDataListEmptyContentCell";
          emptyListContainerRow.Cells.Add(emptyListContainerCell);
          // Content
          HtmlTable emptyListContent = new HtmlTable();
          emptyListContent.Attributes["class"] = "pagedDataListEmptyContent";
          emptyListContent.CellPadding = 4;
          HtmlTableRow emptyListContentRow = new HtmlTableRow();
          emptyListContent.Rows.Add(emptyListContentRow);
          HtmlTableCell emptyListContentCell = new HtmlTableCell();
          emptyListContentCell.Attributes["class"] = "pagedDataListEmptyContentImageCell";
          emptyListContentRow.Cells.Add(emptyListContentCell);
          // Content Image
          Image emptyListContentImage = new Image();
          emptyListContentImage.ImageUrl = EmptyListImageUrl;
          emptyListContentCell.Controls.Add(emptyListContentImage);
          // Content Message
          emptyListContentCell = new HtmlTableCell();
          emptyListContentCell.Attributes["class"] = "pagedDataListEmptyContentMessageCell";
          emptyListContentRow.Cells.Add(emptyListContentCell);
          // A literal EmptyListMessage wins over the resource. The resource is looked up by the
          // runtime type, so a subclass reads its own resources. The text is written as raw HTML.
          emptyListContentCell.InnerHtml = string.IsNullOrEmpty(EmptyListMessage) ?
            GRM.GetString(this.GetType(), EmptyListMessageResourceID) :
            EmptyListMessage;

          // Add content
          emptyListContainerCell.Controls.Add(emptyListContent);

          // Add Empty list controls
          contentCell.Controls.Add(emptyListContainer);
        }
      }
      container.Controls.Add(contentTable);

      if(DataSourceCount > 0)
        GenerateBottomPager(container);

      return container;
    }
    #endregion
    #region public virtual string GetPostBackClientButtonClickScript(string buttonName, string argument)
    public virtual string GetPostBackClientButtonClickScript(string buttonName, string argument)
    {
      string script = string.Empty;
      // The enum name goes into the string, giving for example "ButtonClick=Save,7", which
      // RaisePostBackEvent splits on '=' and then ','. Neither buttonName nor argument may contain
      // those characters.
      string pagerClickArguments = string.Format("{0}={1},{2}", PostBackAction.ButtonClick, buttonName, argument);
      script = this.Page.ClientScript.GetPostBackClientHyperlink(this, pagerClickArguments);
      return script;
    }
    #endregion

    #region Pagers
    #region private void GenerateTopPager(Control containerControl)
    private void GenerateTopPager(Control containerControl)
    {
      // Drawn for Top, Both and any other value except Bottom. The same check in
      // GenerateBottomPager excludes only Top.
      if(PagerPosition != PagedDataListPagerPosition.Bottom)
      {
        Table pagerContainerTable = new Table();
        pagerContainerTable.Attributes["style"] = "width:100%;";
        TableRow pagerContainerRow = new TableRow();
        string cellClass = "listContentLine";
        TableCell foundItemsCell = new TableCell();
        foundItemsCell.Attributes["id"] = "foundEntriesCell";
        foundItemsCell.Attributes["class"] = cellClass;
        foundItemsCell.Text = GenerateFoundItemCellHtml();
        TableCell pageSizeCell = new TableCell();
        pageSizeCell.Attributes["id"] = "pageSizeCell";
        pageSizeCell.Attributes["class"] = cellClass;
        pageSizeCell.Attributes["align"] = "right";
        // A supplied PageSizeTemplate replaces the default size links. It is instantiated once per
        // pager, so twice when both pagers are shown.
        if(PageSizeTemplate != null)
        {
          PageSizeTemplate.InstantiateIn(pageSizeCell);
        }
        else
        {
          FillPageSizeCellControls(pageSizeCell);
        }
        pagerContainerRow.Cells.Add(foundItemsCell);
        pagerContainerRow.Cells.Add(pageSizeCell);
        pagerContainerTable.Rows.Add(pagerContainerRow);
        containerControl.Controls.Add(pagerContainerTable);
      }
    }
    #endregion
    #region private void GenerateBottomPager(Control containerControl)
    private void GenerateBottomPager(Control containerControl)
    {
      if(PagerPosition != PagedDataListPagerPosition.Top)
      {
        Table pagerContainerTable = new Table();
        pagerContainerTable.Attributes["style"] = "width:100%;";
        TableRow pagerContainerRow = new TableRow();
        TableCell currentPageCell = new TableCell();
        // Page links appear only when there is more than one page. For example, 25 items at size
        // 10 get links, while 10 items at size 10 leave the cell empty.
        if(DataSourceCount > PageSize)
        {
          FillCurrentPageCellControls(currentPageCell);
        }
        TableCell pageSizeCell = new TableCell();
        pageSizeCell.Attributes["align"] = "right";
        if(PageSizeTemplate != null)
        {
          PageSizeTemplate.InstantiateIn(pageSizeCell);
        }
        else
        {
          FillPageSizeCellControls(pageSizeCell);
        }
        pagerContainerRow.Cells.Add(currentPageCell);
        pagerContainerRow.Cells.Add(pageSizeCell);
        pagerContainerTable.Rows.Add(pagerContainerRow);
        containerControl.Controls.Add(pagerContainerTable);
      }
    }
    #endregion
    #region private string GenerateFoundItemCellHtml()
    private string GenerateFoundItemCellHtml()
    {
      int recordsFound = DataSourceCount;
      // With CurrentPage 2, PageSize 10 and 25 items, the start is 21 and the end is min(30, 25) =
      // 25, so the format receives (25, 21, 25).
      int pageStart = CurrentPage * PageSize + 1;
      int pageEnd = Math.Min((CurrentPage + 1) * PageSize, DataSourceCount);

      return string.Format(PagerFoundCaptionFormat, recordsFound, pageStart, pageEnd);
    }
    #endregion

    #region private void FillPageSizeCellControls(Control container)
    private void FillPageSizeCellControls(Control container)
    {
      container.Controls.Add(new LiteralControl(PagerEntriesPerPageCaption));
      for(int i = 0, l = PageSizes.Length; i < l; i++)
      {
        int pageSize = PageSizes[i];
        // Inside the loop i is always below l, so this puts a separator before every size except
        // the first. With sizes {10, 25, 50} and PageSize 25, the output is "10 | 25 | 50", where
        // 10 and 50 are postback links and 25 is plain text.
        bool showSpan = i > 0 && i < l;
        if(showSpan)
        {
          container.Controls.Add(new LiteralControl(" | "));
        }
        if(PageSize == pageSize)
        {
          container.Controls.Add(new LiteralControl(pageSize.ToString()));
        }
        else
        {
          HyperLink pageSizeLinkControl = new HyperLink();
          pageSizeLinkControl.Attributes["class"] = "pageSelector";
          string pagerClickArguments = Page.ClientScript.GetPostBackClientHyperlink(this, string.Format("{0}={1}", PostBackAction.SetPageSize, pageSize));
          pageSizeLinkControl.NavigateUrl = pagerClickArguments;
          pageSizeLinkControl.Text = pageSize.ToString();
          container.Controls.Add(pageSizeLinkControl);
        }
      }
    }
    #endregion
    #region private void FillCurrentPageCellControls(Control container)
    private void FillCurrentPageCellControls(Control container)
    {
      string previousLabelText = GRM.GetString(typeof(PagedDataList), "Previous");
      string nextLabelText = GRM.GetString(typeof(PagedDataList), "Next");
      // Previous is left out on the first page. The clamp at 0 keeps the target valid.
      if(CurrentPage != 0)
      {
        // Previous
        container.Controls.Add(CreateCurrentPageLinkControl(Math.Max(CurrentPage - 1, 0), previousLabelText));
      }

      container.Controls.Add(new LiteralControl(" "));
      PageRange pageRange = GetCurrentPageRange();
      // End is exclusive, and labels are one-based. For example, 25 items at size 10 give the
      // range 0..3, shown as 1 | 2 | 3 with the current page as plain text.
      for(int i = pageRange.Start; i < pageRange.End; i++)
      {
        bool showSpan = i > pageRange.Start && i < pageRange.End;
        if(showSpan)
        {
          container.Controls.Add(new LiteralControl(" | "));
        }
        if(i == CurrentPage)
        {
          container.Controls.Add(new LiteralControl((i + 1).ToString()));
        }
        else
        {
          container.Controls.Add(CreateCurrentPageLinkControl(i));
        }
      }
      container.Controls.Add(new LiteralControl(" "));
      // Next is shown whenever the current page is not the last index inside the window.
      if(CurrentPage != pageRange.End - 1)
      {
        // Next
        container.Controls.Add(CreateCurrentPageLinkControl(Math.Min(CurrentPage + 1, pageRange.End), nextLabelText));
      }
    }
    #endregion
    #region private Control CreateCurrentPageLinkControl(int pageNum)
    private Control CreateCurrentPageLinkControl(int pageNum)
    {
      return CreateCurrentPageLinkControl(pageNum, null);
    }
    #endregion
    #region private Control CreateCurrentPageLinkControl(int pageNum, string text)
    /// <summary>
    /// A null or empty text falls back to the one-based page number. Every link posts back
    /// "SetCurrentPage=n" with the zero-based n.
    /// </summary>
    private Control CreateCurrentPageLinkControl(int pageNum, string text)
    {
      HyperLink link = new HyperLink();
      if(string.IsNullOrEmpty(text))
      {
        text = (pageNum + 1).ToString();
      }
      string pagerClickArguments = Page.ClientScript.GetPostBackClientHyperlink(this, string.Format("{0}={1}", PostBackAction.SetCurrentPage, pageNum));
      link.NavigateUrl = pagerClickArguments;
      link.Attributes["class"] = "pageSelector";
      link.Text = text;
      return link;
    }
    #endregion
    #region private PageRange GetCurrentPageRange()
    /// <summary>
    /// The window spans up to ten slots with End exclusive, so it shows at most nine page links.
    /// Example: 1000 items at size 10 give 100 pages; page 50 gives s = 45 and e = min(54, 100) =
    /// 54, i.e. indexes 45..53. On the last page, 99, e = 100 and s moves back from 94 to 91, so
    /// the window still holds nine links.
    /// </summary>
    private PageRange GetCurrentPageRange()
    {
      int cwindow = 10;
      int cpage = CurrentPage;
      int total = (int)Math.Ceiling((double)DataSourceCount / (double)PageSize);
      // The division is integer, so c is 5 and Math.Ceiling has no effect.
      int c = (int)Math.Ceiling((double)(cwindow / 2));
      int s = Math.Max(cpage - c, 0);
      int e = Math.Min((s + cwindow - 1), total);
      // When e was capped by the total, s slides left so the window keeps its width near the end,
      // but never below 0.
      s = Math.Max(s - Math.Max(cwindow - (e - s) - 1, 0), 0);
      return new PageRange(s, e);
    }
    #endregion
    /// <summary>
    /// Start is inclusive and End exclusive, as FillCurrentPageCellControls loops from Start to End
    /// minus one.
    /// </summary>
    private class PageRange
    {
      public int Start { get { return _start; } set { _start = value; } }
      public int End { get { return _end; } set { _end = value; } }

      private int _start = 0;
      private int _end = 0;
      public PageRange(int start, int end)
      {
        _start = start;
        _end = end;
      }
    }
    #endregion
    /// <summary>
    /// The member names are written as text into postback arguments and read back with Enum.Parse.
    /// Renaming a member breaks any link rendered before the change.
    /// </summary>
    private enum PostBackAction
    {
      SetPageSize,
      SetCurrentPage,
      ButtonClick,
    }
  }
}
