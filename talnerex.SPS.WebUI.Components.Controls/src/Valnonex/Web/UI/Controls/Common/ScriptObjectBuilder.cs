using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;

namespace Valnonex.Web.UI.Controls.Common
{
    /// <summary>
    /// Names a client script file that a script type (e.g. ContextsScripts) brings to the page.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ClientScriptFileAttribute : Attribute
    {
        public ClientScriptFileAttribute(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }
    }

    /// <summary>
    /// Builds the script manager's references of the client script files of script types.
    /// </summary>
    public class ScriptObjectBuilder
    {
        public static ScriptObjectBuilder Instance { get; } = new ScriptObjectBuilder();

        public IEnumerable<ScriptReference> GetScriptReferences(Type scriptType)
        {
            return scriptType.GetCustomAttributes(typeof(ClientScriptFileAttribute), true)
                .Cast<ClientScriptFileAttribute>()
                .Select(a => new ScriptReference(a.Path));
        }
    }

    /// <summary>
    /// The client scripts of the services the pages call.
    /// </summary>
    [ClientScriptFile("/SPS/_Scripts/Services.js")]
    public class ServicesScripts
    {
    }
}
