/*
 * Lists announcements in a paged data list, newest first. OnInit sets the default row template
 * when none was given, before base initialization runs. The where expression always starts with
 * the shared visibility filter from SupportHelper. Any WhereExpression set from outside is added
 * after it with AND, inside parentheses.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using talnerex.SPS.DataLayer;

using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.Components;
using talnerex.Portal.UI.Utility;

namespace talnerex.Portal.UI.Pages.Support.UserControls
{
    public partial class AnnouncementsList : ListUserControl
    {
        protected PagedDataList announcementsItemsList;

        protected override Guid ObjectClassId
        {
            get
            {
                return SPSDataEngineSchemaReader.ClassGetIDFromName("SVMAnnouncementClassBase");
            }
        }

        public override HtmlTable MainTableControl
        {
            get
            {
                // Returns null, so this list exposes no main table.
                return null;
            }
        }

        public Guid TabulatorId
        {
            get
            {
                Guid result = Guid.Empty;
                // Outside a BasePage the tabulator id is Guid.Empty.
                BasePage page = this.Page as BasePage;
                if (page != null)
                {
                    result = page.TabulatorId;
                }
                return result;
            }
        }

        /// <summary>
        /// Used only when RowTemplate is null or empty.
        /// </summary>
        private string _defaultRowTemplate = "~/Portal/GridTemplates/AnnouncementItemTemplate.ascx";
        
        #region Event Handlers
        protected override void OnInit(EventArgs e)
        {
            // Runs before base.OnInit, so RowTemplate already holds a value while the base
            // initializes.
            InitRowTemplate();

            base.OnInit(e); 
        }

        private void InitRowTemplate()
        {
            if (String.IsNullOrEmpty(RowTemplate))
            {
                RowTemplate = _defaultRowTemplate;
            }
        }
        #endregion Event Handlers

        #region Overriden Methods

        protected override string GetAdditionalColumns()
        {
           return SupportHelper.GetAnnouncementAdditionalColumns();
        }

        protected override string GetWhereExpression()
        {
            string visabilityExpression = SupportHelper.GetAnnouncementBasicWhereExpression();

            if (!string.IsNullOrEmpty(WhereExpression))
            {
                // Example: basic filter B and WhereExpression W give "B AND (W)". The parentheses
                // keep an OR inside W from getting around the visibility filter.
                visabilityExpression = string.Format("{0} AND ({1})", visabilityExpression, WhereExpression);
            }

            return visabilityExpression;
        }

        protected override void InitSelectParams(talnerex.Portal.UI.Components.FragmentRequestParams selectParams)
        {
            // Column name and direction are consecutive array entries. They are set before the
            // base call, which receives the same params object.
            selectParams.OrderByArray = new string[] { "CreatedDate", "DESC" };
            base.InitSelectParams(selectParams);
        }

        protected override PagedDataList GetDataBoundControl()
        {
            return announcementsItemsList;
        }
        #endregion Overriden Methods
    }
}
