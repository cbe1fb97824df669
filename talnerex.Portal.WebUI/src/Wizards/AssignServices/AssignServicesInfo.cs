using Valnonex.ServiceCatalog.Contracts.DataContracts;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using talnerex.Portal.Common.DataContracts;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.WebUI.Components.Controls;

namespace talnerex.Portal.WebUI.Wizards.AssignServices
{
  [Serializable]
  public class AssignServicesInfo
  {
    /// <summary>
    /// The field name and its string value differ; the string is the key that is used, so changing
    /// it breaks lookups of data stored under it.
    /// </summary>
    internal static string UsedAsTargetWhereExpressionCollectionKey = "UsedAsAccountWhereExpressionCollectionKey";
    internal static string UsedAsTargetServiceWhereExpressionCollectionKey = "UsedAsTargetServiceWhereExpressionCollectionKey";
    /// <summary>
    /// The related incident handling is filled in the portfolio wizard in step two
    /// </summary>
    public TicketHandling RelatedIncidentHandling { get; set; }

    List<Guid> _servicesWhichAreExcluded;
    /// <summary>
    /// A collection of all services which are excluded
    /// </summary>
    public List<Guid> ServicesWhichAreExcluded
    {
      // Lists created lazily are never null, so callers such as Clear can call methods on them
      // without a null check.
      get { return _servicesWhichAreExcluded ?? (_servicesWhichAreExcluded = new List<Guid>()); }
      set { _servicesWhichAreExcluded = value; }
    }

    /// <summary>
    /// Gets or sets the proccessed excluded services. This list contains all excluded services, which are also selected.
    /// </summary>
    /// <value>The proccessed excluded services.</value>
    List<Guid> _proccessedExcludedServices;
    public List<Guid> ProccessedExcludedServices
    {
      get { return _proccessedExcludedServices ?? (_proccessedExcludedServices = new List<Guid>()); }
      set { _proccessedExcludedServices = value; }
    }

    List<String> _processedMutuallyExcludedServices;
    public List<String> ProcessedMutuallyExcludedServices
    {
      get { return _processedMutuallyExcludedServices ?? (_processedMutuallyExcludedServices = new List<String>()); }
      set { _processedMutuallyExcludedServices = value; }
    }

    /// <summary>
    /// All required service infos which are must-needs to select other services
    /// </summary>
    public IDictionary<int, MutualServicesInfo> RequiredServiceInfos { get; set; } = new Dictionary<int, MutualServicesInfo>();


    Guid _incidentComputer;
    Guid _incidentInitiator;
    Guid _topCombinedServiceId;
    public AssignServicesInfo()
    {
      this._bookingInfos = new List<ServiceBookingInfo>();
      this._orderInfo = new OrderInfo();
    }

    private IDictionary<Guid, SelectedObjectInfo> _serviceRowsDict;
    public IDictionary<Guid, SelectedObjectInfo> ServiceRowsDict
    {
      get { return _serviceRowsDict; }
      set { _serviceRowsDict = value; }
    }

    private Hashtable _serviceRows;

    public Hashtable ServiceRows
    {
      get { return _serviceRows; }
      set { _serviceRows = value; }
    }

    private PortfolioSelectionMode _catalogSeletion;

    public PortfolioSelectionMode CatalogSelection
    {
      get { return this._catalogSeletion; }
      set { _catalogSeletion = value; }
    }

    public Guid SelectedCatalogID
    {
      // With no order object the catalog id reads as empty, and setting it creates the order
      // first.
      get { return this._orderInfo == null ? Guid.Empty : this._orderInfo.CatalogId; }
      set
      {
        if (_orderInfo == null)
        {
          _orderInfo = new OrderInfo();
        }
        this._orderInfo.CatalogId = value;
      }
    }

    private OrderInfo _orderInfo;
    public OrderInfo Order
    {
      get { return this._orderInfo; }
      set { this._orderInfo = value; }
    }


    List<ServiceBookingInfo> _bookingInfos;
    public List<ServiceBookingInfo> Bookings
    {
      get { return this._bookingInfos; }
      set { this._bookingInfos = value; }
    }

    string _recipientName;
    public string RecipientName
    {
      get { return this._recipientName; }
      set { this._recipientName = value; }
    }

    string _costCenterName;
    public string CostCenterName
    {
      get { return _costCenterName; }
      set { this._costCenterName = value; }
    }

    public void Clear()
    {
      // Clear resets the wizard state but keeps the order, recipient, cost center and incident
      // fields.
      SelectedCatalogID = Guid.Empty;

      this.RequiredDataFilled = false;
      // ServiceRows is set to null, not emptied; the grid then falls back to an empty selection.
      this.ServiceRows = null;
      this.ProccessedExcludedServices.Clear();
      this.ProcessedMutuallyExcludedServices.Clear();
      this.ServicesWhichAreExcluded.Clear();
      this.ServiceSetServices.Clear();
      this.RequiredServiceInfos.Clear();
      this.Bookings.Clear();

      this.DirectServices.Clear();
      this.RequiredServices.Clear();
      this.SelectedServicesProccessed.Clear();
      this.Services.Clear();
      this.ProccessedServicesWithRequired.Clear();
    }

    Dictionary<Guid, ServiceInfoDetail> _services;
    public Dictionary<Guid, ServiceInfoDetail> Services
    {
      get { return _services ?? (_services = new Dictionary<Guid, ServiceInfoDetail>()); }
      set { _services = value; }
    }

    HashSet<Guid> _directServices;
    /// <summary>
    /// Should contain all selected services
    /// </summary>
    public HashSet<Guid> DirectServices
    {
      get { return _directServices ?? (_directServices = new HashSet<Guid>()); }
      set { _directServices = value; }
    }

    /// <summary>
    /// Gets all services which are direct selected as well as required in this context
    /// </summary>
    public Guid[] AllServices
    {
      // An id that is both direct and required appears twice, because Concat does not remove
      // duplicates.
      get { return this.DirectServices.Concat(this.RequiredServices).ToArray(); }
    }

    HashSet<Guid> _requiredServices;
    /// <summary>
    /// Should contain all required services
    /// </summary>
    public HashSet<Guid> RequiredServices
    {
      get { return _requiredServices ?? (_requiredServices = new HashSet<Guid>()); }
      set { _requiredServices = value; }
    }

    bool _requiredDataFilled;
    /// <summary>
    /// Wenn wahr, sind die Collections in diesem Objekt, also: DirectServices, RequiredServices, Services gefüllt.
    /// </summary>
    /// <value><c>true</c> if [required data filled]; otherwise, <c>false</c>.</value>
    public bool RequiredDataFilled
    {
      get { return this._requiredDataFilled; }
      set { _requiredDataFilled = value; }
    }

    HashSet<Guid> _serviceIsProccessed;
    public HashSet<Guid> SelectedServicesProccessed
    {
      get { return _serviceIsProccessed ?? (_serviceIsProccessed = new HashSet<Guid>()); }
      set { _serviceIsProccessed = value; }
    }

    Dictionary<Guid, HashSet<Guid>> _serviceSetServices;
    public Dictionary<Guid, HashSet<Guid>> ServiceSetServices
    {
      get { return _serviceSetServices ?? (_serviceSetServices = new Dictionary<Guid, HashSet<Guid>>()); }
      set { _serviceSetServices = value; }
    }

    /// <summary>
    /// Removes the given service from the bookings and from the collection SelectedServicesProccessed.
    /// </summary>
    /// <param name="serviceID">The service id.</param>
    private void RemoveService(Guid serviceID)
    {
      // Only the first booking for the service is removed; any further bookings with the same id
      // stay.
      var booking = Bookings.FirstOrDefault(info => info.ServiceID == serviceID);
      if (booking != null)
      {
        Bookings.Remove(booking);
      }

      this.SelectedServicesProccessed.Remove(serviceID);
    }

    /// <summary>
    /// Removes the given service with all its dependencies. Handling of 'excluded services' and 'set services' is implemented.
    /// </summary>
    /// <param name="serviceID">The service id.</param>
    public void RemoveServiceAndDependencies(Guid serviceID)
    {
      this.RemoveService(serviceID);

      if (TopCombinedServiceId == serviceID)
      {
        TopCombinedServiceId = Guid.Empty;
      }

      if (ServiceSetServices.ContainsKey(serviceID))
      {
        // Members of the set that the user also selected directly stay in place; only members that
        // came with the set are removed, recursively.
        foreach (Guid item in ServiceSetServices[serviceID])
        {
          // Remove the services of the service-set which are not processed as selected services.
          if (!this.SelectedServicesProccessed.Contains(item))
          {
            RemoveServiceAndDependencies(item);
          }
        }

        // The set entry is removed after the loop, because removing it during the iteration would
        // change the dictionary being enumerated.
        this.ServiceSetServices.Remove(serviceID);
      }

      this.DirectServices.Remove(serviceID);
      if (this.ProccessedExcludedServices.Contains(serviceID))
      {
        this.ProccessedExcludedServices.Remove(serviceID);
      }

      if (this.ServicesWhichAreExcluded.Contains(serviceID))
      {
        this.ServicesWhichAreExcluded.Remove(serviceID);
      }

      if (this.Services.ContainsKey(serviceID))
      {
        this.Services.Remove(serviceID);
      }
      if (this.ProccessedServicesWithRequired.Contains(serviceID))
      {
        this.ProccessedServicesWithRequired.Remove(serviceID);
      }

      // Keys are collected first and removed afterwards, since RequiredServiceInfos cannot be
      // changed while its values are being enumerated.
      var keysToRemove = new List<int>();
      foreach (MutualServicesInfo requiredServiceInfo in this.RequiredServiceInfos.Values.ToList())
      {
        if (requiredServiceInfo.ExcludingServiceID == serviceID)
        {
          keysToRemove.Add(requiredServiceInfo.GetHashKey());
          // This recursive call may remove other entries from RequiredServiceInfos, since the loop
          // enumerates a copy of its values.
          this.RemoveServiceAndDependencies(requiredServiceInfo.ExcludedServiceID);
          // The required service is also dropped from RequiredServices, since the service that
          // needed it is gone.
          this.RequiredServices.Remove(requiredServiceInfo.ExcludedServiceID);
        }
      }

      foreach (int keyToRemove in keysToRemove)
      {
        this.RequiredServiceInfos.Remove(keyToRemove);
      }
    }


    List<Guid> _proccessedServicesWithRequired;
    public List<Guid> ProccessedServicesWithRequired
    {
      get { return _proccessedServicesWithRequired ?? (_proccessedServicesWithRequired = new List<Guid>()); }
      set { _proccessedServicesWithRequired = value; }
    }

    public Guid IncidentComputer
    {
      get { return this._incidentComputer; }
      set { _incidentComputer = value; }
    }

    public Guid IncidentInitiator
    {
      get { return this._incidentInitiator; }
      set { _incidentInitiator = value; }
    }

    public Guid TopCombinedServiceId
    {
      get { return this._topCombinedServiceId; }
      set { _topCombinedServiceId = value; }
    }

    public IDictionary<Guid, ServiceData> CurrentServices { get; set; }

    public OrderPricingDetails OrderPricing { get; set; }
  }
}
