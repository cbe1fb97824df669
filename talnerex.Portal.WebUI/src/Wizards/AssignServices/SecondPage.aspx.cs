/*
 * Drives one wizard step for assigning services: the user picks a catalog, searches, and selects
 * services in a grid. The step then runs a chain of fill requests for service sets, targets,
 * excluded services, required services and custom forms before the wizard may go on. On load it
 * seeds the grid's selection once from objects chosen earlier and creates the five request
 * helpers. It also scopes the catalog lookup and hands any postback argument to each request that
 * recognizes it. Both validation and those postbacks enter the same chain of private methods. Each
 * method calls the next only when its request's FillData succeeds, and the chain ends in
 * FinishValidation, which marks the required data as filled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI.HtmlControls;
using talnerex.Portal.Common;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.WebUI.Utility;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Security;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using talnerex.SPS.WebUI.Components.Controls.Search;
using talnerex.SPS.WebUI.Components.Controls.Wizards;
using talnerex.SPS.WebUI.Components.Controls.Wizards.WizardTemplates;

namespace talnerex.Portal.WebUI.Wizards.AssignServices
{
    /// <summary>
    /// State shared across steps lives in UserData.CustomData, an AssignServicesInfo. This page
    /// both reads it and writes selections and flags back into it.
    /// </summary>
    public class SecondPage : WizardDataPageControl<AssignServicesInfo>
    {
        protected HtmlTableRow TrCatalogSelection;
        protected TextBoxLink TextBoxLinkCatalog;
        protected ServicesGrid AssignServicesGrid;
        protected SearchPanel searchPanel;

        /// <summary>
        /// These fields start null and are created in OnLoad. The chain methods below skip any
        /// request that is still null instead of treating it as a failure.
        /// </summary>
        private FillServiceTargetRequest _fillTargetRequest;
        private FillServiceCustomFormRequest _fillCustomFormRequest;
        private FillServiceSetRequest _fillServiceSetRequest;
        private FillExcludedServicesRequest _fillExcludedServicesRequest;
        private FillRequiredServicesRequest _fillRequiredServicesRequest;

        protected override void OnInit(EventArgs e)
        {
            // Handlers are attached before base.OnInit so the controls' events raised later in the
            // page lifecycle reach this page.
            TextBoxLinkCatalog.ReferenceChanged += OnCatalogReferenceChanged;
            searchPanel.SearchRunEvent += RunSearchClick;
            AssignServicesGrid.SelectedServicesNotAvailable += OnGridSelectedServicesNotAvailable;
            base.OnInit(e);
        }

        private void RunSearchClick(object sender, EventArgs e)
        {
            // A search replaces the grid's whole filter with the panel's final where clause, and
            // the reload then applies it.
            AssignServicesGrid.FilterExpression = searchPanel.GetFinalWhereClause();
            AssignServicesGrid.ReloadData();
        }

        protected override void OnLoad(EventArgs e)
        {
            // Sets the object class the search area builds its conditions for; the class ID is
            // fixed here.
            searchPanel.searchArea.ObjectClassID = new Guid("6a357121-4580-4579-a85d-86b2a431ba21");

            AssignServicesInfo assignInfo = UserData.CustomData;

            AssignServicesGrid.CustomData = assignInfo;
            ServicesGrid grid = AssignServicesGrid;

            // ServiceRows is null only until the first load stores a table, so the seeding below
            // happens once per wizard run.
            if (assignInfo.ServiceRows == null)
            {
                // Keeps only preselected objects whose type is a service bundle, service,
                // configuration group or service set.
                var serviceIds = UserData.SelectObjects.Where(obj => obj.TypeId == PortalConsts.ServiceBundleTypeID
                                                                          || obj.TypeId == PortalConsts.ServiceTypeID
                                                                          || obj.TypeId == PortalConsts.ConfigurationGroupTypeID
                                                                          || obj.TypeId == PortalConsts.ServiceSetTypeID)
                                                           .Select(fi => fi.ObjectId)
                                                           .ToArray();

                // Maps those object IDs to service row IDs by loading rows whose
                // [Expression-ObjectID] is in the list.
                IEnumerable<Guid> serviceRowIds = FragmentRequestBase.SimpleLoad(PortalConsts.ServiceClassBaseID, "ID",
                                                     AsqlHelper.BuildInCondition("[Expression-ObjectID]", serviceIds))
                                                                     .Rows.Cast<DataRow>().Select(r => r.Field<Guid>("ID"));

                // Every ID maps to a null ServiceData. The same Hashtable becomes both ServiceRows
                // and the source of the grid's selected rows.
                var services = new Hashtable(serviceRowIds.ToDictionary(id => id, id => (SPS.Contracts.Portal.DataContracts.ServiceData) null));
                assignInfo.ServiceRows = services;
                grid.SelectedRows = new SPS.WebUI.Components.Controls.Grids.RecordCollection(services);
            }

            if (_fillTargetRequest == null)
            {
                _fillTargetRequest = new FillServiceTargetRequest(Page, assignInfo);
            }

            if (_fillCustomFormRequest == null)
            {
                _fillCustomFormRequest = new FillServiceCustomFormRequest(Page, assignInfo);
            }

            if (_fillServiceSetRequest == null)
            {
                _fillServiceSetRequest = new FillServiceSetRequest(Page, assignInfo, grid);
            }

            if (_fillExcludedServicesRequest == null)
            {
                _fillExcludedServicesRequest = new FillExcludedServicesRequest(Page, assignInfo, grid);
            }

            if (_fillRequiredServicesRequest == null)
            {
                _fillRequiredServicesRequest = new FillRequiredServicesRequest(Page, assignInfo);
            }
            string whereClause = null;

            // For NoPortfolios the catalog row is hidden and the lookup gets an empty clause.
            // UserPortfoliosOnly restricts portfolios to the order's recipient, while
            // AllPortfolios passes Guid.Empty. Any other mode leaves the clause null.
            switch (assignInfo.CatalogSelection)
            {
                case PortfolioSelectionMode.NoPortfolios:
                    {
                        TrCatalogSelection.Visible = false;
                        whereClause = string.Empty;
                        break;
                    }
                case PortfolioSelectionMode.UserPortfoliosOnly:
                    {
                        whereClause = CatalogExpressions.GetPortfolioAudienceWhereClause(assignInfo.Order.RecipientID, false);
                        break;
                    }
                case PortfolioSelectionMode.AllPortfolios:
                    {
                        whereClause = CatalogExpressions.GetPortfolioAudienceWhereClause(Guid.Empty, false);
                        break;
                    }
            }
            TextBoxLinkCatalog.WhereClause = whereClause;

            // __EVENTARGUMENT is the ASP.NET postback argument, so it is null on a plain request
            // and nothing below runs then.
            string eventArgs = Page.Request["__EVENTARGUMENT"];

            // These checks are independent ifs, so one argument could be handled by several
            // requests, in the order written.
            if (eventArgs != null)
            {
                if (_fillServiceSetRequest != null && _fillServiceSetRequest.IsPostBackRequest(eventArgs))
                {
                    var result = _fillServiceSetRequest.ProcessPostBack(eventArgs);
                    if (result.IsSuccessful)
                    {
                        ProcessServiceSetServices();
                    }
                }

                if (_fillTargetRequest != null && _fillTargetRequest.IsPostBackRequest(eventArgs))
                {
                    var result = _fillTargetRequest.ProcessPostBack(eventArgs);
                    if (result.IsSuccessful)
                    {
                        FillRequiredTarget();
                    }
                }

                if (_fillCustomFormRequest != null && _fillCustomFormRequest.IsPostBackRequest(eventArgs))
                {
                    var result = _fillCustomFormRequest.ProcessPostBack(eventArgs);
                    // Other postbacks of the custom form request are only processed; the chain
                    // continues only for a fill request.
                    if (_fillCustomFormRequest.IsFillRequest(eventArgs) && result.IsSuccessful)
                    {
                        FillRequiredCustomForm();
                    }
                }

                if (_fillExcludedServicesRequest != null && _fillExcludedServicesRequest.IsPostBackRequest(eventArgs))
                {
                    // Depending on the result, this either continues the chain from excluded
                    // services or reruns the whole validation from the start.
                    var result = _fillExcludedServicesRequest.ProcessPostBack(eventArgs);
                    if (result.IsSuccessful)
                    {
                        ProcessExcludedServices();
                    }
                    else
                    {
                        ValidatePageData();
                    }
                }

                if (_fillRequiredServicesRequest != null && _fillRequiredServicesRequest.IsPostBackRequest(eventArgs))
                {
                    // The result is ignored, and the chain always restarts from service sets so
                    // that services can be recalculated.
                    _fillRequiredServicesRequest.ProcessPostBack(eventArgs);
                    ProcessServiceSetServices();
                }
            }
            base.OnLoad(e);
        }

        public override void CollectPageData()
        {
            // Copies control state back into the shared data; the cast assumes the grid's selected
            // rows are a Hashtable.
            UserData.CustomData.SelectedCatalogID = TextBoxLinkCatalog.ReferencedFragmentID;
            UserData.CustomData.ServiceRows = (Hashtable) AssignServicesGrid.SelectedRows;
        }

        public override bool ValidatePageData()
        {
            // With no service selected, an alert is registered and the step fails before any fill
            // request runs.
            if (AssignServicesGrid.SelectedRows.Count == 0)
            {
                RegisterStartupAlert(GetPageString("Error.InputTitle"), GetPageString("Error.Services"));
                return false;
            }
            else
            {
                // After FinishValidation has set RequiredDataFilled, validation passes without
                // rerunning the chain. Otherwise the full chain runs, and the method returns false
                // as soon as any request's FillData fails.
                return UserData.CustomData.RequiredDataFilled || ProcessServiceSetServices();
            }
        }

        private void OnGridSelectedServicesNotAvailable(object sender, EventArgs<Guid[]> args)
        {
            Guid[] selectedServiceIds = args.Data;

            // The class's display expression is read from schema metadata and aliased as Display,
            // so each unavailable service can be named in the alert.
            var displayExpression = SPSDataEngineSchemaReader.ClassGetMetaInfo(PortalConsts.ServiceClassBaseID, "DisplayExpression");

            var table = FragmentRequestBase.SimpleLoad(PortalConsts.ServiceClassBaseID, displayExpression + " AS Display",
                                                       AsqlHelper.BuildInCondition("ID", selectedServiceIds));

            IEnumerable<string> displays = table.Rows.Cast<DataRow>().Select(r => r.Field<string>("Display"));

            // Names are joined with newlines and wrapped in newlines. For services "A" and "B" the
            // inserted text is "\nA\nB\n".
            Wizard.RegisterStartupAlert(GetPageString("Error.SelectedServiceOutOfScrope", "\n" + String.Join("\n", displays) + "\n"));
        }



        private void OnCatalogReferenceChanged(object sender, EventArgs e)
        {
            TextBoxLink boundControl = sender as TextBoxLink;
            AssignServicesInfo assignInfo = UserData.CustomData;
            var catalogChanged = false;

            if (boundControl != null)
            {
                // The comparison happens before the overwrite. Resetting CurrentServices and
                // reloading the grid happen even when the same catalog was chosen again.
                catalogChanged = assignInfo.SelectedCatalogID != boundControl.ReferencedFragmentID;
                assignInfo.SelectedCatalogID = boundControl.ReferencedFragmentID;
                assignInfo.CurrentServices = null;
                AssignServicesGrid.ReloadData();
            }

            if (catalogChanged)
            {
                // Only a real catalog change drops selections, bookings and services. The
                // null-conditional calls allow collections that were never created.
                assignInfo.ServiceRows?.Clear();
                assignInfo.Bookings?.Clear();
                assignInfo.Services?.Clear();
            }
        }

        /// <summary>
        /// Chain order: service sets, recalculation, targets, excluded services, required services,
        /// custom forms, finish. Entering at a later method skips the earlier steps.
        /// </summary>
        private bool ProcessServiceSetServices()
        {
            if (_fillServiceSetRequest != null)
            {
                if (!_fillServiceSetRequest.FillData())
                {
                    return false;
                }
            }

            // Services are recalculated from the shared data after service sets are filled and
            // before targets, so later steps see the expanded selection.
            AssignServicesHelper.RecalculateServices(UserData.CustomData);
            return FillRequiredTarget();
        }

        /// <summary>
        /// The targets step is entered directly from its own successful postback, and otherwise
        /// follows service sets.
        /// </summary>
        private bool FillRequiredTarget()
        {
            if (_fillTargetRequest != null)
            {
                if (!_fillTargetRequest.FillData())
                {
                    return false;
                }
            }

            return ProcessExcludedServices();
        }

        /// <summary>
        /// Entered directly after a successful excluded-services postback; continues with required
        /// services.
        /// </summary>
        private bool ProcessExcludedServices()
        {
            if (_fillExcludedServicesRequest != null)
            {
                if (!_fillExcludedServicesRequest.FillData())
                {
                    return false;
                }
            }

            return ProcessRequiredServices();
        }

        /// <summary>
        /// Does not recalculate services. Only a postback of the required request restarts the
        /// chain at service sets.
        /// </summary>
        private bool ProcessRequiredServices()
        {
            if (_fillRequiredServicesRequest != null)
            {
                if (!_fillRequiredServicesRequest.FillData())
                {
                    return false;
                }
            }

            return FillRequiredCustomForm();
        }

        /// <summary>
        /// This is the last fill step. When the custom form request succeeds or is absent,
        /// validation finishes.
        /// </summary>
        private bool FillRequiredCustomForm()
        {
            if (_fillCustomFormRequest != null)
            {
                if(!_fillCustomFormRequest.FillData())
                {
                    return false;
                }
            }

            return FinishValidation();
        }

        private bool FinishValidation()
        {
            // Sets the wizard's command to Next, marks the required data as filled and runs page
            // validation. The method always returns true, whatever Page.Validate finds.
            Wizard.buttonCommand = WizardControl.ButtonCommand.Next;
            UserData.CustomData.RequiredDataFilled = true;
            Page.Validate();
            return true;
        }
    }
}
