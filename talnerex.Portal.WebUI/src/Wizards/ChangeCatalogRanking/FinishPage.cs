/*
 * Shows every portfolio catalog in a grid ordered by ranking. When the wizard completes, it sends
 * the row keys to the catalog service in grid order as the new ranking. On the first, non-postback
 * load it localizes the toolbar title and column captions, loads the catalogs in ascending Ranking
 * order, and adds each one as a grid row keyed by its ID. Catalogs whose state is not Enabled are
 * drawn in grey. On completion the keys are read back from the grid rows, so the row order at that
 * moment is what gets stored.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI;
using Infragistics.WebUI.UltraWebGrid;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls;
using talnerex.SPS.WebUI.Components.Controls.Grids;
using talnerex.SPS.WebUI.Components.Controls.Toolbars;
using talnerex.SPS.WebUI.Components.Controls.Wizards.WizardTemplates;
using talnerex.Portal.Client;
using Valnonex.ServiceCatalog.Contracts.ServiceContracts;
using Valnonex.Services.Client;

namespace talnerex.Portal.WebUI.Wizards.ChangeCatalogRanking
{
    /// <summary>
    /// Wizard page whose data is a list of Guids; it asks for a data context, since
    /// RequiresDataContext returns true.
    /// </summary>
    public class FinishPage : WizardDataPageControl<List<Guid>>
    {
        #region Protected fields

        protected BasicToolbar ItemsToolbar;
        protected BasicGrid Catalogs;

        #endregion

        #region Properties

        /// <summary>
        /// Required Data Context
        /// </summary>
        public override bool RequiresDataContext
        {
            get
            {
                return true;
            }
        }

        #endregion

        #region Protected methods

        protected override void OnWizardLoad()
        {
            // Grid rows and captions are built only for the initial request; OnComplete later
            // reads whatever rows the grid holds at that point.
            if (!Page.IsPostBack)
            {                
                this.ItemsToolbar.Items.FromKeyLabel("Title").Text = this.GetPageString("Title");
                
                // The key of each column in the first band is also the page-string key for that
                // column's header caption.
                foreach (UltraGridColumn col in this.Catalogs.Bands[0].Columns)
                {
                    col.Header.Caption = this.GetPageString(col.Key);
                }

                // Loads every record of the portfolio base class (the filter 1 = 1 matches all
                // rows), sorted by Ranking ascending. Responsible joins last and first name with a
                // comma, and ISNULL drops the ', ' part when the first name is null, leaving only
                // the last name.
                DataRowCollection records = FragmentRequestBase.BasicLoad(
                                                SPSDataEngineSchemaReader.ClassGetIDFromName("SPSPortfolioClassBase"), 
                                                "Ranking, ObjectID, Name, Currency.CurrencyCode as Currency, ActiveFrom, ActiveUntil, T(SPSCommonClassBase).State as Status, T(SPSCommonClassBase).State.DisplayString as StatusString, InternalContact.LastName + ISNULL(', ' + InternalContact.FirstName,'') as Responsible, ResponsibleRole.Name as ResponsibleRole", 
                                                "1 = 1", 
                                                0,
                                                0, 
                                                new[] {"Ranking", "asc"}, 
                                                null).Rows;

                foreach (DataRow record in records)
                {
                    // A missing or unparsable date becomes DateTime.MinValue, which the row below
                    // turns into an empty cell rather than a date string.
                    DateTime activeFrom = record["ActiveFrom"].ParseDateTime(DateTime.MinValue);
                    DateTime activeUntil = record["ActiveUntil"].ParseDateTime(DateTime.MinValue);
                    // An unparsable state falls back to 1000 before the cast; the row is greyed
                    // whenever the result is anything other than Enabled.
                    PortfolioState state = (PortfolioState)(record["Status"].ParseInt(1000));
                    string statusString = record["StatusString"].ParseString(string.Empty);             

                    // Cell values follow the grid's column order: a false flag first, then
                    // ranking, object ID, name, currency, status text, the two dates as short date
                    // strings, and the responsible role.
                    UltraGridRow row = new UltraGridRow(new object[] {
                                                                    false, 
                                                                    record["Ranking"].ParseInt(0), 
                                                                    record["ObjectID"].ParseString(""), 
                                                                    record["Name"].ParseString(""),  
                                                                    record["Currency"].ParseString(""),
                                                                    statusString,
                                                                    activeFrom != DateTime.MinValue ? activeFrom.ToShortDateString() : "",
                                                                    activeUntil != DateTime.MinValue ? activeUntil.ToShortDateString() : "" ,
                                                                    record["ResponsibleRole"].ParseString("")
                                                                    })
                    {
                        // Чтобы в строках таблицы сохранить порядок, в котором они придут с сервера.
                        Key = record["ID"].ParseGuid(Guid.Empty).ToString()
                    };

                    this.Catalogs.Rows.Add(row);

                    // Catalogs in any state other than Enabled stay in the list and keep their
                    // place in the order, but are drawn light grey.
                    if (state != PortfolioState.Enabled)
                        row.Style.ForeColor = System.Drawing.Color.LightGray;
                }
            }
                
            // The base wizard load runs on every request, after the first-load setup.
            base.OnWizardLoad();
        }

        protected override void OnComplete()
        {
            // Row keys hold catalog IDs as strings. A key that does not parse becomes Guid.Empty,
            // so the array has one entry per grid row, in the grid's current row order.
            Guid[] ids = (from UltraGridRow row in this.Catalogs.Rows select ConvertHelper.ParseGuid(row.Key, Guid.Empty)).ToArray();

            // The ordered IDs are the whole request; no ranking numbers are sent, only the
            // sequence.
            GenericServiceFactory.ExecuteRest<ICatalogService>(svc => svc.UpdateCatalogsRanking(ids));
        }

        #endregion
    }
}
