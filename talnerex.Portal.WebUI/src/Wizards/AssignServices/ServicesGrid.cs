/*
 * Shows one page of catalog services for the wizard's recipient and catalog in an Infragistics
 * grid, with a checkbox column for choosing services across pages. The current page, total count,
 * page size, filter and chosen services are cached in ViewState, while the grid's selected-row
 * collection is kept in session data under a generated id. Reading Services or SelectedServices
 * refills an empty cache through AssignServicesHelper, and paging or ReloadData clears the page
 * cache so the next read fetches again. Checkbox edits change the selection, and each PreRender
 * rebinds the grid and reports chosen services that lack an object id.
 */
using Infragistics.WebUI.UltraWebGrid;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.WebUI.Utility;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.Contracts.Portal.DataContracts.Catalog;
using talnerex.SPS.DataLayer;
using talnerex.SPS.WebUI.Components.Controls;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;
using talnerex.SPS.WebUI.Components.Controls.Grids;
using talnerex.SPS.WebUI.Resources;
using System.Web.UI.WebControls;
using System.Web.UI;
using talnerex.SPS.Utility;
using talnerex.SPS.Config;
using PageEventArgs = Infragistics.WebUI.UltraWebGrid.PageEventArgs;

namespace talnerex.Portal.WebUI.Wizards.AssignServices
{
  public class ServicesGrid : BasicGrid
  {
    private static readonly ResHelper Res = GRM.GetHelper(typeof(ServicesGrid));
    private string _servicesKey = "Services";
    private string _selectedServicesKey = "SelectedServices";
    private string _filterExpressionKey = "FilterExpression";
    private const string _totalKey = "Total";
    private const string _pageSizeKey = "PageSize";
    /// <summary>
    /// Id of the session entry holding the selected rows. It stays empty until the first SaveState,
    /// then is reused on every postback because LoadViewState restores it.
    /// </summary>
    private Guid _selectedRowsSessionID = Guid.Empty;
    /// <summary>
    /// Session key unique per grid instance, built from the ClientID with underscores replaced by
    /// "x", so several grids on one page do not share a selection.
    /// </summary>
    private string SelectedServicesRowsKey
    {
      get { return "SericesGrid" + this.ClientID.Replace("_", "x") + "SelectedRows"; }
    }

    /// <summary>
    /// Lazily fetches only the current page. The pager is 1-based and the request index is not, so
    /// pager page 1 asks for index 0. The fetch also stores the total count and fills
    /// CustomData.CurrentServices keyed by service id. Nothing is fetched while CustomData is null.
    /// </summary>
    private ServiceData[] Services
    {
      get
      {
        var services = ViewState[_servicesKey] as ServiceData[];
        if (services == null && CustomData != null)
        {
          int total;
          services = AssignServicesHelper.GetServices(new ServicesSearchRequest()
          {
            UserId = CustomData.Order.RecipientID,
            CatalogId = CustomData.SelectedCatalogID,
            CatalogSelectionMode = (int)CustomData.CatalogSelection,
            PageSize = PageSize,
            PageIndex = DisplayLayout.Pager.CurrentPageIndex - 1,
            WhereExpression = FilterExpression
          }, out total
              );
          ViewState[_servicesKey] = services;
          TotalCount = total;
          CustomData.CurrentServices = services.ToDictionary(sd => sd.Id);

        }

        return services;
      }
      set
      {
        ViewState[_servicesKey] = value;
      }
    }
    private int TotalCount
    {
      get { return (ViewState[_totalKey] == null) ? 0 : (int)ViewState[_totalKey]; }
      set { ViewState[_totalKey] = value; }
    }
    /// <summary>
    /// Read from settings with a default of 15 on first use, then cached in ViewState so later
    /// reads skip the settings lookup.
    /// </summary>
    private int PageSize
    {
      get
      {
        int pageSize = ViewState[_pageSizeKey] != null ? (int)ViewState[_pageSizeKey] : 0;
        if (pageSize == 0)
        {
          pageSize = Provider.Settings.GetInt("talnerex.SPS.Console-gridPageSize", 15);
          ViewState[_pageSizeKey] = pageSize;
        }
        return pageSize;
      }
    }

    /// <summary>
    /// Rebuilds the selection when the ViewState cache is empty. Ids in SelectedRows are fetched in
    /// one IN query, and an id that the query no longer returns becomes a placeholder holding only
    /// that id. Without selected rows, the ServiceData values of CustomData.ServiceRows are used,
    /// otherwise an empty array. The result is cached and SelectedRows is rebuilt from it, keyed by
    /// id.
    /// </summary>
    private ServiceData[] SelectedServices
    {
      get
      {
        var selectedServices = ViewState[_selectedServicesKey] as ServiceData[];

        if (selectedServices == null && CustomData != null)
        {
          var selRows = SelectedRows;
          var serviceRows = CustomData.ServiceRows;
          if (selRows != null && selRows.Count > 0)
          {
            var idsCollection = selRows.Keys.Cast<Guid>();
            var ids = idsCollection as Guid[] ?? idsCollection.ToArray();
            int total;
            var services = AssignServicesHelper.GetServices(new talnerex.SPS.Contracts.Portal.DataContracts.Catalog.ServicesSearchRequest()
            {
              WhereExpression = AsqlHelper.BuildInCondition("ID", ids),
              UserId = CustomData.Order.RecipientID,
              CatalogId = CustomData.SelectedCatalogID,
              CatalogSelectionMode = (int)CustomData.CatalogSelection
            }
              , out total
              );
            selectedServices = ids.Select(id =>
            {
              var serviceData = services.FirstOrDefault(service => service.Id == id);
              if (serviceData == null)
              {
                serviceData = new ServiceData();
                serviceData.Id = id;
              }
              return serviceData;
            }).ToArray();
          }
          else if (serviceRows != null)
          {
            selectedServices = serviceRows.Values.OfType<ServiceData>().ToArray();
          }
          else
          {
            selectedServices = new ServiceData[0];
          }
          ViewState[_selectedServicesKey] = selectedServices;
          SelectedRows = new RecordCollection(new Hashtable(selectedServices.ToDictionary(sd => sd.Id)));
        }
        return selectedServices;
      }
      // Also replaces SelectedRows, so SelectedServices and SelectedRows always hold the same ids
      // after assignment.
      set
      {
        ViewState[_selectedServicesKey] = value;
        SelectedRows = new RecordCollection(new Hashtable(value.ToDictionary(sd => sd.Id)));
      }
    }
    public AssignServicesInfo CustomData { get; set; }
    public string FilterExpression
    {
      get { return ViewState[_filterExpressionKey] as string; }
      set { ViewState[_filterExpressionKey] = value; }
    }

    protected override int CalculateCount()
    {
      return base.TotalRows;
    }

    /// <summary>
    /// Reads the session id from slot 8, which SaveState appends, and restores SelectedRows from
    /// session data because slot 5 was emptied before it was saved.
    /// </summary>
    protected override void LoadViewState(object state)
    {
      base.LoadViewState(state);
      object[] baseState = (object[])state;
      _selectedRowsSessionID = (Guid)baseState[8];
      SelectedRows = SessionDataContainerHelper.GetSessionData<RecordCollection>(_selectedRowsSessionID, SelectedServicesRowsKey);
    }

    protected override object SaveViewState()
    {
      return this.SaveState(base.SaveViewState());
    }

    /// <summary>
    /// Assumes the base state is an array with at least eight slots. The RecordCollection in slot 5
    /// is moved into session storage and replaced by an empty one, which keeps the selection out of
    /// the page's ViewState. The session id goes into a ninth slot for LoadViewState.
    /// </summary>
    private object[] SaveState(object baseSaveObject)
    {
      object[] baseState = (object[])baseSaveObject;

      if (_selectedRowsSessionID == Guid.Empty)
      {
        _selectedRowsSessionID = SequentialGuid.NewSqlGuid();
      }
      Guid sessionID = _selectedRowsSessionID;
      SessionDataContainerHelper.SetSessionData(sessionID, SelectedServicesRowsKey, baseState[5] as RecordCollection);
      return new object[]{
      baseState[0],
      baseState[1],
      baseState[2],
      baseState[3],
      baseState[4],
      new RecordCollection(),
      baseState[6],
      baseState[7],
      sessionID
      };
    }

    /// <summary>
    /// Handlers are attached before base.OnInit so they exist before any grid events fire.
    /// </summary>
    protected override void OnInit(EventArgs e)
    {
      CssClass += " CommonBorderNoTop";
      InitializeRow += ServicesGrid_InitializeRow;
      UpdateCellBatch += ServicesGridUpdateCellBatch;
      PageIndexChanged += ServicesGridPageIndexChanged;
      base.OnInit(e);
    }

    /// <summary>
    /// Captions are set and the grid is rebound here on each request, after postback events have
    /// changed the page or the selection.
    /// </summary>
    protected override void OnPreRender(EventArgs e)
    {
      FillGridColumnTitles(this);
      UpdateGridData(CustomData, Services, SelectedServices);
      base.OnPreRender(e);
    }

    public event EventHandler<EventArgs<Guid[]>> SelectedServicesNotAvailable;
    protected void RaiseSelectedServicesNotAvailable(Guid[] serviceObjectIDs)
    {
      if (SelectedServicesNotAvailable != null)
      {
        SelectedServicesNotAvailable(this, new EventArgs<Guid[]>(serviceObjectIDs));
      }
    }

    /// <summary>
    /// Clearing the cache makes the Services getter fetch the newly selected page on its next read,
    /// which happens in OnPreRender.
    /// </summary>
    void ServicesGridPageIndexChanged(object sender, PageEventArgs e)
    {
      Services = null;

    }

    /// <summary>
    /// Only edits in the "Selected" column are handled. An Id cell that does not parse gives
    /// Guid.Empty and the edit is ignored. A checked service must be on the current page to be
    /// added, and it is not added twice. An unchecked service is removed from the list and from
    /// SelectedRows. Assigning SelectedServices at the end saves the list to ViewState and rebuilds
    /// SelectedRows from it.
    /// </summary>
    void ServicesGridUpdateCellBatch(object sender, CellEventArgs e)
    {
      var grid = sender as BasicGrid;

      if (grid != null && e.Cell.Column != null)
      {
        if (e.Cell.Column.Key == "Selected")
        {
          var serviceIdString = e.Cell.Row.Cells.FromKey("Id").Value;
          Guid serviceID = ConvertHelper.ParseGuid(serviceIdString, Guid.Empty);
          if (serviceID != Guid.Empty)
          {
            bool selected = ConvertHelper.ParseBool(e.Cell.Row.Cells.FromKey("Selected").Value, false);
            var services = Services;
            if (services == null)
            {
              services = new ServiceData[0];
            }

            var selServices = new List<ServiceData>(SelectedServices ?? new ServiceData[0]);
            if (selected)
            {
              ServiceData serviceToAdd = Array.Find(services, service => service.Id == serviceID);
              if (serviceToAdd != null)
              {
                // If this service is not yet selected, add it
                if(!selServices.Any(sd => sd.Id == serviceToAdd.Id))
                {
                  selServices.Add(serviceToAdd);
                }
                grid.SelectedRows[serviceToAdd.Id] = serviceToAdd;
              }
            }
            else
            {
              ServiceData serviceToRemove = selServices.Find(service => service.Id == serviceID);
              if(serviceToRemove != null)
              {
                selServices.Remove(serviceToRemove);
                if (grid.SelectedRows.Contains(serviceToRemove.Id))
                {
                  grid.SelectedRows.Remove(serviceToRemove.Id);
                }
              }
            }
            SelectedServices = selServices.ToArray();
          }
        }
      }
    }

    void ServicesGrid_InitializeRow(object sender, RowEventArgs e)
    {
      UltraGridRow row = e.Row;
      foreach (UltraGridCell c in row.Cells)
      {
        if (c.Column.Type == ColumnType.CheckBox)
        {
          c.Column.CellStyle.HorizontalAlign = HorizontalAlign.Center;
          c.Column.CellStyle.CssClass += "fixGridCheckBox fixCheckBox";
        }
        // Sorting by the checkbox column is turned off.
        if (c.Column.BaseColumnName.Equals("Selected"))
        {
          c.Column.SortIndicator = SortIndicator.Disabled;
        }
      }
    }

    /// <summary>
    /// Fills the grid column titles by searching for a language specific resource key named like the column key. If no resource for this column is found, the Caption of the column is not modified.
    /// </summary>
    /// <param name="grid">The grid.</param>
    /// <exception cref="System.ArgumentNullException">grid</exception>
    public void FillGridColumnTitles(BasicGrid grid)
    {
      if (grid == null)
      {
        throw new ArgumentNullException("grid");
      }

      var cols = grid.Columns;

      foreach (UltraGridColumn c in cols)
      {
        if (c.Hidden == true)
        {
          continue;
        }

        string key = c.Key;

        string strTitle = Res.GetTypeString("Columns." + key);

        // A lookup result starting with "[?:" is taken to mean no resource exists, so the column
        // keeps its existing caption.
        if (!strTitle.StartsWith("[?:", StringComparison.InvariantCultureIgnoreCase))
        {
          c.Header.Caption = strTitle;
        }
      }

    }

    /// <summary>
    /// Resets to the first page, because the pager index is 1-based, then rebinds with freshly
    /// fetched data and the current selection.
    /// </summary>
    public void ReloadData()
    {
      Services = null;
      DisplayLayout.Pager.CurrentPageIndex = 1;
      UpdateGridData(CustomData, Services, SelectedServices);
    }
    public void UpdateGridData(AssignServicesInfo customData, ServiceData[] services, ServiceData[] selectedServices)
    {
      Rows.Clear();

      DataSource = GetDataSource(services, customData, selectedServices);
      DataBind();

      // A fetched page with no services clears the whole selection. A null services array instead
      // goes on to filter the selection.
      if (services != null && services.Length == 0)
      {
        SelectedServices = new ServiceData[0];
      }
      else if (selectedServices != null)
      {
        // Do not add selected services which are not currently existing and send a event about this
        List<ServiceData> checkedSelectedServices = new List<ServiceData>();
        List<Guid> selServicesWithoutAssociatedSoBelongNoCatalog = new List<Guid>();
        foreach (ServiceData selSvc in selectedServices)
        {
          Guid checkSvcID = selSvc.Id;
          // Entries with an empty id are dropped without being reported. Entries with an empty
          // ObjectId are dropped and their ids are passed to SelectedServicesNotAvailable after
          // the filtered selection is saved.
          if (checkSvcID != Guid.Empty)
          {
            if (selSvc.ObjectId != Guid.Empty)
            {
              checkedSelectedServices.Add(selSvc);
              SelectedRows[selSvc.Id] = selSvc;
            }
            else
            {
              selServicesWithoutAssociatedSoBelongNoCatalog.Add(checkSvcID);
            }
          }
        }

        SelectedServices = checkedSelectedServices.ToArray();
        if (selServicesWithoutAssociatedSoBelongNoCatalog.Count > 0)
        {
          RaiseSelectedServicesNotAvailable(selServicesWithoutAssociatedSoBelongNoCatalog.ToArray());
        }

      }
      DisplayLayout.Pager.AllowPaging = true;
      DisplayLayout.Pager.AllowCustomPaging = true;
      TotalRows = TotalCount;
      DisplayLayout.Pager.PageSize = PageSize;
      // Rounds up so a partial last page counts, for example 31 services at 15 per page give 3
      // pages.
      DisplayLayout.Pager.PageCount = (int)Math.Ceiling((double)TotalCount / (double)PageSize);

      SelectAllMode = SelectMode.Linked;
      SelectAllStatus = false;
    }

    /// <summary>
    /// Returns an empty array when customData is null or no services are displayed. Otherwise each
    /// displayed service is wrapped and marked selected if its id is in selectedServices, or always
    /// marked selected when showOnlySelected is true.
    /// </summary>
    private static AssignServiceData[] GetDataSource(ServiceData[] displayedServices, AssignServicesInfo customData, ServiceData[] selectedServices, bool showOnlySelected = false)
    {
      List<AssignServiceData> result = new List<AssignServiceData>();
      // With post back the controls use the viewstate handling to save their values, that is why it is needed to create the data with the saved values every time, because the viewstate handling reassign the saved values after this method.
      if (customData != null)
      {
        if (displayedServices != null && displayedServices.Length != 0)
        {
          var serviceList = new List<ServiceData>();
          if (!showOnlySelected && selectedServices != null)
          {
            serviceList.AddRange(selectedServices);
          }

          foreach (var service in displayedServices)
          {
            AssignServiceData serviceItem = new AssignServiceData(service)
            {
              Selected = showOnlySelected || serviceList.Any(s => service.Id == s.Id)
            };

            result.Add(serviceItem);
          }
        }
      }

      return result.ToArray();
    }
  }
}
