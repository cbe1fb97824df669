/*
 * Builds the portal search results page, which runs one set of search terms against several kinds
 * of records and shows them together in a single multi-template grid. On load the search panel is
 * set up, taking the terms from the query string on first request. At pre-render the grid is
 * filled: each query runs only when its licence certificate check passes. Each query's rows are
 * paired with the record type IDs they belong to, and those IDs are also paired with the user
 * control that renders them. The per-kind Get*WhereExpression and Get*AdditionalColumns methods
 * are virtual, so a derived page can change what each query selects and filters on.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.Pages.Catalog;
using talnerex.Portal.UI.Pages.Catalog.UserControls;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Security;
using talnerex.SPS.Utility;
using talnerex.SPS.Contracts.Portal.DataContracts.Catalog;
using talnerex.Portal.UI.Components;
using Valnonex.ServiceCatalog.Contracts.ServiceContracts;
using talnerex.Portal.Common.DataContracts;
using Valnonex.Services.Client;

namespace talnerex.Portal.UI.Pages
{
    public class PortalSearch : BasePage
	{
        protected MultiTemplatesGrid portalSearchItems;
        protected CatalogPopups catalogPopups;
        protected talnerex.Portal.UI.UserControls.LightSearchPanel lightSearchPanel;


		#region ServiceCatalog helper columns
		/// <summary>
		/// Catalog type IDs used to split the service search results by type and to route all four
		/// types to the service item template.
		/// </summary>
		Guid _serviceTypeID = PortalConsts.ServiceTypeID;
        Guid _serviceSetTypeID = PortalConsts.ServiceSetTypeID;
        Guid _serviceBundleTypeID = PortalConsts.ServiceBundleTypeID;
        Guid _configurationGroup = PortalConsts.ConfigurationGroupTypeID;
		#endregion

		#region Svm Workplace/KBArticles grid helper columns
        /// <summary>
        /// Resolved by schema type name when each page instance is constructed; each type gets its
        /// own item template in the grid.
        /// </summary>
        Guid _changeTypeID = SPSDataEngineSchemaReader.TypeGetIDFromName("SVMChangeRequestType");
        Guid _incidentTypeID = SPSDataEngineSchemaReader.TypeGetIDFromName("SPSActivityTypeIncident");
        Guid _kbArticleTypeID = SPSDataEngineSchemaReader.TypeGetIDFromName("SVMKBArticleType");
        Guid _announcementTypeID = SPSDataEngineSchemaReader.TypeGetIDFromName("SVMAnnouncementType");
		#endregion

        /// <summary>
        /// User fragment ID of the interactive principal for the current request; it is static, but
        /// it reads the per-request principal on every access.
        /// </summary>
        protected static Guid CurrentUser
        {
            get { return SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID; }
        }

		#region Page OnLoad & OnPreRender

		/// <summary>
		/// Runs before postback events and pre-render, so the search panel is configured before any
		/// query reads its terms.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			InitControls();
		}

		/// <summary>
		/// Building the grid here rather than in OnLoad means postback handlers, such as a new
		/// search, have already updated the panel's terms before the queries run.
		/// </summary>
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			InitMultiTemplatesGrid();
		} 

		#endregion

		#region Init page controls

		private void InitControls()
		{
			InitSearchPanel();
		}

		/// <summary>
		/// Terms come from the query string only on the first request; on postback the panel keeps
		/// the value it already holds.
		/// </summary>
		private void InitSearchPanel()
		{
			if (!IsPostBack)
			{
				lightSearchPanel.SearchTerms = Request["SearchTerms"];
			}
			lightSearchPanel.HeaderTextResourceID = "PortalSearchPanel.Header";
			lightSearchPanel.TextResourceID = "PortalSearchPanel.Text";
			lightSearchPanel.ValidateSearchTerms = false;
		}
		/// <summary>
		/// Each block adds a TemplateDataMapping that pairs type IDs with rows, and a
		/// TemplateUrlMapping that pairs the same IDs with the control that renders them; the grid
		/// links the two through those type IDs.
		/// </summary>
		private void InitMultiTemplatesGrid()
		{
            if (CertificateValidator.IsSvmCertificateValid())
            {
                DataTable kbArticles = GetKBArticles();
                // A null table means the full-text search found no articles, so no KB mapping is
                // added and the grid gets no KB rows.
                if (kbArticles != null)
                {
                    List<Guid> kbArticleTypes = new List<Guid>();
                    kbArticleTypes.Add(_kbArticleTypeID);
                    TemplateDataMapping kbArticleDataMapping = new TemplateDataMapping(kbArticleTypes, kbArticles);
                    TemplateUrlMapping kbTemplateMapping = new TemplateUrlMapping(kbArticleTypes, "~/Portal/GridTemplates/KBArticleItemTemplate.ascx");
                    portalSearchItems.TemplatesDataMapping.Add(kbArticleDataMapping);
                    portalSearchItems.TemplatesUrlMapping.Add(kbTemplateMapping);
                }
            }

            if (CertificateValidator.IsSvcCertificateValid())
            {
                DataTable services = GetServices();
                List<Guid> serviceTypes = new List<Guid>();
                serviceTypes.Add(_serviceTypeID);
                serviceTypes.Add(_serviceSetTypeID);
                serviceTypes.Add(_serviceBundleTypeID);
                serviceTypes.Add(_configurationGroup);

                // The service table mixes all four catalog types, so it is split into one data
                // mapping per type; a type with no matching rows gets no data mapping.
                AddTemplatesDataMapping(services, _serviceTypeID);
                AddTemplatesDataMapping(services, _serviceSetTypeID);
                AddTemplatesDataMapping(services, _serviceBundleTypeID);
                AddTemplatesDataMapping(services, _configurationGroup);

                // A single URL mapping sends all four service types to one shared item template.
                TemplateUrlMapping serviceTemplateMapping = new TemplateUrlMapping(serviceTypes, "~/Portal/GridTemplates/ServiceItemTemplate.ascx");
                portalSearchItems.TemplatesUrlMapping.Add(serviceTemplateMapping);
			}


            if (CertificateValidator.IsSvmCertificateValid())
            {
                DataTable incidents = GetIncidents();
                List<Guid> incidentTypes = new List<Guid>();
                incidentTypes.Add(_incidentTypeID);
                TemplateDataMapping incidentDataMapping = new TemplateDataMapping(incidentTypes, incidents);
                TemplateUrlMapping incidentTemplateMapping = new TemplateUrlMapping(incidentTypes, "~/Portal/GridTemplates/IncidentItemTemplate.ascx");
                portalSearchItems.TemplatesDataMapping.Add(incidentDataMapping);
                portalSearchItems.TemplatesUrlMapping.Add(incidentTemplateMapping);

                DataTable changes = GetChanges();
                List<Guid> changeTypes = new List<Guid>() { _changeTypeID };
                TemplateDataMapping changeDataMapping = new TemplateDataMapping(changeTypes, changes);
                TemplateUrlMapping changeTemplateMapping = new TemplateUrlMapping(changeTypes, "~/Portal/GridTemplates/ChangeItemTemplate.ascx");
                portalSearchItems.TemplatesDataMapping.Add(changeDataMapping);
                portalSearchItems.TemplatesUrlMapping.Add(changeTemplateMapping);

                DataTable announcements = GetAnnouncements();
                List<Guid> announcementTypes = new List<Guid>();
                announcementTypes.Add(_announcementTypeID);
                TemplateDataMapping announcementDataMapping = new TemplateDataMapping(announcementTypes, announcements);
                TemplateUrlMapping announcementTemplateMapping = new TemplateUrlMapping(announcementTypes, "~/Portal/GridTemplates/AnnouncementItemTemplate.ascx");
                portalSearchItems.TemplatesDataMapping.Add(announcementDataMapping);
                portalSearchItems.TemplatesUrlMapping.Add(announcementTemplateMapping);
            }
            // Runs after every mapping is added, so paging from the request applies to the whole
            // combined grid.
            CatalogHelper.InitDataListPageNumAndSizeFromRequest(portalSearchItems);
		}

		/// <summary>
		/// Filters with a DataTable expression on the TypeId column; for example a Guid formats as
		/// 'xxxxxxxx-xxxx-...' inside quotes. The Length check is needed because CopyToDataTable
		/// throws InvalidOperationException when given no rows.
		/// </summary>
		private void AddTemplatesDataMapping(DataTable servicesTable, Guid typeID)
		{
            DataRow[] rows = servicesTable.Select(String.Format("TypeId = '{0}'", typeID));
            if (rows.Length > 0)
                portalSearchItems.TemplatesDataMapping.Add(new TemplateDataMapping(new List<Guid>() { typeID }, rows.CopyToDataTable())); 
        }

        // Single quotes are doubled once, where the terms go into the query text
        // (PageHelper.DefineLikeSearchCriteria); the full-text search takes the terms as typed.
        private string ValidateSearchTerm(string terms)
        {
            return terms;
        }

		#endregion

		/// <summary>
		/// Registers the page scripts.
		/// </summary>
		protected override void RegisterScripts()
		{
			base.RegisterScripts();
			AjaxCatalog.RegisterOnPage(this, catalogPopups);
			PageHelper.RegisterClientScriptInclude(this.Page, this.ResolveUrl("~/Portal/Scripts/ShoppingCart.js"));
			string shoppingCartObject = "var shoppingCart = new talnerex.Objects.createObject('ShoppingCart');";
			PageHelper.RegisterStartupJS(this.Page, "ShoppingCartObject", shoppingCartObject);
		}

		#region Breadcrump navigation items
		/// <summary>
		/// The trail has a single entry: the current page's path, labelled with the localized
		/// "Search" string.
		/// </summary>
		public override List<NavigationItem> GetBreadCrumpNavigationItems()
		{
			List<NavigationItem> navigationItems = new List<NavigationItem>();
			navigationItems.Add(new NavigationItem(this.Request.Url.AbsolutePath, GetPageString("Search")));
			return navigationItems;
		} 
		#endregion

		#region Search methods

		/// <summary>
		/// With no search terms the list stays empty and the result is an empty string; with terms
		/// it holds one expression, so no " AND " is inserted.
		/// </summary>
		protected virtual string GetServicesWhereExpression()
		{
			List<string> whereExpressions = new List<string>();

            if (!string.IsNullOrEmpty(lightSearchPanel.SearchTerms))
            {
				string searchTerm = ValidateSearchTerm(lightSearchPanel.SearchTerms);

                whereExpressions.Add(SearchHelper.GetBaseSearchServiceExpression(searchTerm, lightSearchPanel.SearchTermCombineType.Type));
            }

			return string.Join(" AND ", whereExpressions.ToArray());
		}

		/// <summary>
		/// Joins the basic service columns and the price column expression into one comma-separated
		/// column list.
		/// </summary>
		protected virtual string GetServicesAdditionalColumns()
		{
			List<string> additionalColumnsExpression = new List<string>();
			additionalColumnsExpression.Add(CatalogHelper.GetServicesBasicAdditionalColumns());
			additionalColumnsExpression.Add(CatalogHelper.GetServicesWithPriceColumnExpression());
			return string.Join(",", additionalColumnsExpression.ToArray());
		}

        /// <summary>
        /// Results are scoped to the session's current order recipient and portfolio, and the
        /// portfolio selection mode comes from the global catalog configuration. The service
        /// response is converted to a DataTable so AddTemplatesDataMapping can split it by TypeId.
        /// </summary>
        protected virtual DataTable GetServices()
        {
			ServicesSearchRequest searchRequest = new ServicesSearchRequest();
			searchRequest.UserId = SessionHelper.CurrentOrderRecipient;
			searchRequest.WhereExpression = GetServicesWhereExpression();
			searchRequest.CatalogId = SessionHelper.CurrentPortfolio;
			searchRequest.CatalogSelectionMode = talnerex.SPS.Utility.GlobalConfiguration.GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration.AllowPortfolioSelection;
			ServicesSearchResponse searchResponse = GenericServiceFactory.ExecuteRest<ICatalogService, ServicesSearchResponse>(svc => svc.GetServices(searchRequest));

			return talnerex.Portal.UI.Components.DataTableConverters.ServiceListTableConverter.ConvertToDataTable(searchResponse.Services);
        }

		protected virtual string GetIncidentsAdditionalColumns()
		{
			return SupportHelper.GetIncidentAdditionalColumns();
		}

		/// <summary>
		/// The basic incident filter is always included; the term filter is ANDed onto it only when
		/// terms are present, e.g. "basic AND search".
		/// </summary>
		protected virtual string GetIncidentsWhereExpression()
		{
			List<string> whereExpressions = new List<string>();
			whereExpressions.Add(SupportHelper.GetIncidentBasicWhereExpression());

			if (!string.IsNullOrEmpty(lightSearchPanel.SearchTerms))
			{
				string searchTerm = ValidateSearchTerm(lightSearchPanel.SearchTerms);

				whereExpressions.Add(SearchHelper.GetBaseSearchIncidentExpression(searchTerm, lightSearchPanel.SearchTermCombineType.Type));
			}

			return string.Join(" AND ", whereExpressions.ToArray());
		}

        /// <summary>
        /// Incidents and changes query the same activity class, so the where expression and extra
        /// columns are what decide which activities end up in each table.
        /// </summary>
        protected virtual DataTable GetIncidents()
        {
            Guid activityClassID = SPSDataEngineSchemaReader.ClassGetIDFromName("SPSActivityClassBase");
			FragmentRequestBase request = new FragmentRequestBase(activityClassID, ColumnSelectOption.AllColumnsWithDescriptions, GetIncidentsAdditionalColumns());
			request.Where = GetIncidentsWhereExpression();

			// Sorts newest first by creation date.
			string[] orderParams = new string[] { "CreatedDate", "DESC" };
			request.AddExtension(new FragmentRequestExtensionOrdered(0, 0, orderParams));

			request.Load();

			return request.DataSet.Tables[0];
        }

		protected virtual string GetChangesAdditionalColumns()
		{
			return SupportHelper.GetChangeAdditionalColumns();
		}

		/// <summary>
		/// Same pattern as incidents: the base change filter, plus the term filter ANDed on when
		/// there are terms.
		/// </summary>
		protected virtual string GetChangesWhereExpression()
		{
			List<string> whereExpressions = new List<string>();
            whereExpressions.Add(SupportHelper.GetUserChangeBasicWhereExpression());

			if (!string.IsNullOrEmpty(lightSearchPanel.SearchTerms))
			{
				string searchTerm = ValidateSearchTerm(lightSearchPanel.SearchTerms);

				whereExpressions.Add(SearchHelper.GetBaseSearchChangeExpression(searchTerm, lightSearchPanel.SearchTermCombineType.Type));
			}

			return string.Join(" AND ", whereExpressions.ToArray());
		}

		/// <summary>
		/// Same query shape as GetIncidents, with the change-specific columns and filter.
		/// </summary>
		protected virtual DataTable GetChanges()
		{
			Guid activityClassID = SPSDataEngineSchemaReader.ClassGetIDFromName("SPSActivityClassBase");
			FragmentRequestBase request = new FragmentRequestBase(activityClassID, 
				ColumnSelectOption.AllColumnsWithDescriptions, GetChangesAdditionalColumns());
			request.Where = GetChangesWhereExpression();

			string[] orderParams = new string[] { "CreatedDate", "DESC" };
			request.AddExtension(new FragmentRequestExtensionOrdered(0, 0, orderParams));

			request.Load();

			return request.DataSet.Tables[0];
		}

		protected virtual string GetKBArticlesAdditionalColumns()
		{
			return SupportHelper.GetKBArticleAdditionalColumns();
		}

		/// <summary>
		/// With terms, matching IDs come from a full-text search and become an IN condition on ID.
		/// If no IDs match it returns null rather than building an IN condition with an empty list.
		/// Without terms it returns the basic KB filter.
		/// </summary>
		protected virtual string GetKBArticlesWhereExpression()
		{
			
			if (!string.IsNullOrEmpty(lightSearchPanel.SearchTerms))
			{
                string searchTerm = ValidateSearchTerm(lightSearchPanel.SearchTerms);

				Guid[] kbArticlesIDs = SupportHelper.SearchKBArticlesWithFullText(searchTerm, -1, lightSearchPanel.SearchTermCombineType.Type, true);
                if (kbArticlesIDs.Length == 0)
                    return null;
                else
                    return AsqlHelper.BuildInCondition("ID", kbArticlesIDs);
			}
			else
			{
				return SupportHelper.GetKBArticleBasicWhereExpression();
			}
		}

        /// <summary>
        /// Returns null when the where expression is null, meaning no full-text match;
        /// InitMultiTemplatesGrid relies on that null to skip the KB mapping.
        /// </summary>
        protected virtual DataTable GetKBArticles()
        {
            Guid kbArticleClassID = SPSDataEngineSchemaReader.ClassGetIDFromName("SVMKBArticleClassBase");
            string whereExprssion = GetKBArticlesWhereExpression();
            if (whereExprssion == null)
                return null;
            FragmentRequestBase request = new FragmentRequestBase(kbArticleClassID, ColumnSelectOption.AllColumnsWithDescriptions, GetKBArticlesAdditionalColumns());
            request.Where = GetKBArticlesWhereExpression();

            // Articles are ordered by average rating, highest first, rather than by date.
            string[] orderParams = new string[] { "RatingAverage", "DESC" };
            request.AddExtension(new FragmentRequestExtensionOrdered(0, 0, orderParams));

            request.Load();

            return request.DataSet.Tables[0];
        }

		protected virtual string GetAnnouncementsAdditionalColumns()
		{
			return SupportHelper.GetAnnouncementAdditionalColumns();
		}

		/// <summary>
		/// The basic announcement filter is always applied, with the term filter ANDed on when
		/// terms are present.
		/// </summary>
		protected virtual string GetAnnouncementsWhereExpression()
		{
			List<string> whereExpressions = new List<string>();
			whereExpressions.Add(SupportHelper.GetAnnouncementBasicWhereExpression());

			if (!string.IsNullOrEmpty(lightSearchPanel.SearchTerms))
			{
				string searchTerm = ValidateSearchTerm(lightSearchPanel.SearchTerms);
				whereExpressions.Add(SearchHelper.GetBaseSearchAnnouncementExpression(searchTerm, lightSearchPanel.SearchTermCombineType.Type));
			}

			return string.Join(" AND ", whereExpressions.ToArray());
		}

		protected virtual DataTable GetAnnouncements()
		{
			// Announcements are loaded from their own class and sorted newest first, like
			// incidents and changes.
			Guid announcementClassID = SPSDataEngineSchemaReader.ClassGetIDFromName("SVMAnnouncementClassBase");
			FragmentRequestBase request = new FragmentRequestBase(announcementClassID, ColumnSelectOption.AllColumnsWithDescriptions, GetAnnouncementsAdditionalColumns());
			request.Where = GetAnnouncementsWhereExpression();

			string[] orderParams = new string[] { "CreatedDate", "DESC" };
			request.AddExtension(new FragmentRequestExtensionOrdered(0, 0, orderParams));

			request.Load();

			return request.DataSet.Tables[0];
		}

		#endregion
	}
}
