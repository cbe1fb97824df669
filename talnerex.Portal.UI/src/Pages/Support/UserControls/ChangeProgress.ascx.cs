/*
 * Renders the progress chain for one change, identified by ChangeId, which must be set before
 * pre-render. During OnPreRender the steps are fetched from the change service and converted in
 * two stages through Order helpers into chain links. The first and last links then get their own
 * image skins. The back button is the only button in the priority map given for coloring.
 */
namespace talnerex.Portal.UI.Pages.Support.UserControls
{
    using System;
    using System.Collections.Generic;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;

    using talnerex.Portal.UI.Controls;
    using talnerex.Portal.UI.Components;
    using talnerex.SPS.DataLayer;
    using talnerex.SPS.Utility;

    using Valnonex.Contracts.Common;
    using Valnonex.Services.Client;
    using Valnonex.Contracts.ServiceManagement.ServiceContracts;
    using Valnonex.Web.UI.Controls;

    public partial class ChangeProgress : talnerex.Portal.UI.BaseUserControl
    {
        protected HtmlTable mainTable;
        protected Valnonex.Web.UI.Controls.ProgressChain ChangeProgressChain;
        protected PortalButton btnBack;
        protected Control buttonsContainer;

        /// <summary>
        /// Read during pre-render and passed to the service as it is; if never assigned it is
        /// Guid.Empty.
        /// </summary>
        public Guid  ChangeId {get;set;}

        public override HtmlTable MainTableControl
        {
            get
            {
                return mainTable;
            }
        }

        public ProgressChain ProgressChain
        {
            get
            {
                return ChangeProgressChain;
            }
        }

        public override PortalButton BackButton
        {
            get
            {
                return btnBack;
            }
        }

        public override Control ButtonsContainer
        {
            get
            {
                return buttonsContainer;
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            // Built before base.OnPreRender, so the chain already has its items while the base
            // pre-render runs.
            this.InitControls();

            base.OnPreRender(e);
        }

        #region Private Methods

        /// <summary>
        /// Inits controls
        /// </summary>
        private void InitControls()
        {
            this.ChangeProgressChain.ProgressItems = this.BuildProgressChain();

            // The back button is the only entry in the priority map.
            ButtonsHelper.ColorButtonWithHighestPriority(
                new Dictionary<PortalButton, int>()
                {
                    {btnBack, 1},
                }
            );

        }

        private ProgressChainLink[] BuildProgressChain()
        {
            var progressList = new List<ProgressChainLink>();

            // The service is called on every pre-render; the result is not cached.
            var progressSteps = GenericServiceFactory.Execute<IChangeService, ProgressStep[]>(svc => svc.BuildProgressChainForChange(ChangeId, true));
            // Service steps first become step items, then chain links.
            var stepItems = Order.ConvertProgressStepsData(progressSteps);
            var progressItems = Order.ConvertProgressChainData(stepItems);

            // set first and last steps with specific skin
            int total = progressItems.Length;
            // With one step, index 0 and total-1 are the same link, so the completed skin
            // overwrites the submitted one. With no steps, no skin is set.
            if (total > 0)
            {
                progressItems[0].ImageSkinID = "imageSubmittedOrder";
                progressItems[total - 1].ImageSkinID = "imageFulfilledCompleted";
            }

            // Copies the links into a list and returns them as a new array.
            progressList.AddRange(progressItems);

            return progressList.ToArray();
        }

        #endregion Private Methods
    }
}
