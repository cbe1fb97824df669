using System;
using System.Web.UI;

namespace talnerex.Portal.Client.Common
{
    /// <summary>
    /// A template read from a user control (.ascx): each instance loads the control from its url and adds
    /// it to the container under the given container name, so its controls are addressed as
    /// "ContainerName$ControlId" (the list view's item placeholder, for one).
    /// </summary>
    public class CustomTemplate : ITemplate
    {
        private readonly string _templateUrl;
        private readonly string _containerName;

        public CustomTemplate(string templateUrl, string containerName)
        {
            if (String.IsNullOrEmpty(templateUrl))
                throw new ArgumentNullException("templateUrl");
            _templateUrl = templateUrl;
            _containerName = containerName;
        }

        public void InstantiateIn(Control container)
        {
            Control control = container.Page.LoadControl(_templateUrl);
            control.ID = _containerName;
            container.Controls.Add(control);
        }
    }
}
