using System;
using Ajax;
using Valnonex.Contracts.ServiceManagement.DataContracts;
using Valnonex.Contracts.ServiceManagement.ServiceContracts;
using Valnonex.Hosting.Contracts;
using talnerex.SPS.Utility;

namespace talnerex.ServiceManager.Client
{
    /// <summary>
    /// The service desk data that the ticket forms' scripts (IncidentForm, ChangeForm) load while the user
    /// fills the form: the values a chosen quick call or category puts into the form (summary,
    /// description, impact, urgency, category, asset, service). The forms register it for Ajax; the ids
    /// come from the script as text, an empty or unreadable id gives null.
    /// </summary>
    public static class ActivityAjaxService
    {
        [AjaxMethod(HttpSessionStateRequirement.Read)]
        public static QuickCallTemplateInfo GetQuickCallTemplateInfo(string quickCallId)
        {
            Guid id = ConvertHelper.ParseGuid(quickCallId, Guid.Empty);
            return id == Guid.Empty ? null : ContainerFactory.Resolver.Get<IActivityService>().GetQuickCallTemplateInfo(id);
        }

        [AjaxMethod(HttpSessionStateRequirement.Read)]
        public static CategoryInfo GetCategoryInfo(string categoryId)
        {
            Guid id = ConvertHelper.ParseGuid(categoryId, Guid.Empty);
            return id == Guid.Empty ? null : ContainerFactory.Resolver.Get<IActivityService>().GetCategoryInfo(id);
        }
    }
}
