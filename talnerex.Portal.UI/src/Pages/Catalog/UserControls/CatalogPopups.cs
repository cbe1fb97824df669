/*
 * Exposes the control's seven Confirmation fields and its custom form and technical target popups
 * through read-only properties, so code outside the control can reach them. The fields and the
 * properties map one to one. The control supplies no main table of its own.
 */
using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.UserControls;

namespace talnerex.Portal.UI.Pages.Catalog.UserControls
{
    /// <summary> Holds the confirmations and popups the catalog script shows while services are put into the shopping cart. </summary>
    public class CatalogPopups : BaseUserControl
    {
        /// <summary>
        /// No code here assigns these fields, and each property below returns its field unchanged,
        /// so a property is null whenever its field is.
        /// </summary>
        protected Confirmation excludedServicesExistsInWorkplaceConfirmation;
        protected Confirmation excludedServicesExistsInCartConfirmation;
        protected Confirmation excludedEachOthersServicesConfirmation;
        protected Confirmation requiredServicesExistsConfirmation;
        protected Confirmation serviceSetRequiredServices;
        protected Confirmation servicesAddedConfirmation;
        protected Confirmation combinedServiceUpdatedConfirmation;
        protected FillCustomForm customFormPopup;
        protected FillTechnicalTarget technicalTargetPopup;

        /// <summary> Gets the main table control of the user control. </summary>
        /// <remarks> Not used in this control. </remarks>
        public override System.Web.UI.HtmlControls.HtmlTable MainTableControl
        {
            get { return null; }
        }

        /// <summary>
        /// Getter-only, so callers can show or configure the confirmation but cannot replace it
        /// with another instance.
        /// </summary>
        public Confirmation ExcludedServicesExistsInWorkplaceConfirmation { get { return excludedServicesExistsInWorkplaceConfirmation; } }

        public Confirmation ExcludedServicesExistsInCartConfirmation { get { return excludedServicesExistsInCartConfirmation; } }

        public Confirmation ExcludedEachOthersServicesConfirmation { get { return excludedEachOthersServicesConfirmation; } }

        public Confirmation RequiredServicesExistsConfirmation { get { return requiredServicesExistsConfirmation; } }

        public Confirmation ServiceSetRequiredServices { get { return serviceSetRequiredServices; } }

        public Confirmation ServicesAddedConfirmation { get { return servicesAddedConfirmation; } }

        public Confirmation CombinedServiceUpdatedConfirmation { get { return combinedServiceUpdatedConfirmation; } }

        /// <summary>
        /// Like the confirmations, the two popups are reachable but not replaceable from outside.
        /// </summary>
        public FillCustomForm CustomFormPopup { get { return customFormPopup; } }

        public FillTechnicalTarget TechnicalTargetPopup { get { return technicalTargetPopup; } }
    }
}
