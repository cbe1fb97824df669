using System.Collections.Generic;
using System.Text;
using System.Web.UI;

namespace talnerex.SPS.WebUI.Components.Controls {

    /// <summary>
    /// This class provides capability to register links in UpdatePanel by request
    /// </summary>
    internal class LinksControl : Control {

        private Dictionary<string, object> _keys = new Dictionary<string, object>();
        private StringBuilder _links = new StringBuilder(System.Environment.NewLine);

        /// <summary>
        /// Register link
        /// </summary>
        /// <param name="fileKey">string - key of file. No 2 files can be registered for the same key. Second time it will be skipped.</param>
        /// <param name="script">string - script of link</param>
        public void RegisterLink(string fileKey, string  script) {
            // A null fileKey throws ArgumentNullException. For a repeated key, the script passed
            // first is kept.
            if (!_keys.ContainsKey(fileKey)) {
                _keys[fileKey] = null;
                _links.Append(script);
            }
        }
        protected override void Render(HtmlTextWriter writer) {
            // Scripts must be registered before Render. They are written, after a leading newline,
            // ahead of any child controls.
            writer.Write(_links.ToString());
            base.Render(writer);
        }
    }
}
