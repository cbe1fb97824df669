using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Valnonex.Hosting.Contracts
{
    /// <summary>
    /// Base of module registrators: loads registrations from a module config, which is an
    /// embedded resource of the registrator's assembly whose name ends with the file name, or else
    /// a file of that name beside the assembly. Format:
    /// &lt;module&gt;&lt;register type="contract, assembly" mapTo="class, assembly" name="optional"
    /// lifetime="singleton|transient" /&gt;&lt;/module&gt;. A missing config registers nothing.
    /// </summary>
    public abstract class DependencyRegistratorBase
    {
        protected void LoadModuleConfig(IDependencyContainer container, string fileName)
        {
            var assembly = GetType().Assembly;
            string resource = assembly.GetManifestResourceNames()
                .FirstOrDefault(a => a == fileName || a.EndsWith("." + fileName, StringComparison.OrdinalIgnoreCase));
            XDocument config;
            if (resource != null)
            {
                using (var stream = assembly.GetManifestResourceStream(resource))
                    config = XDocument.Load(stream);
            }
            else
            {
                string path = Path.Combine(Path.GetDirectoryName(assembly.Location) ?? string.Empty, fileName);
                if (!File.Exists(path))
                    return;
                config = XDocument.Load(path);
            }

            foreach (var register in config.Descendants("register"))
            {
                Type from = Type.GetType((string)register.Attribute("type"), true);
                Type to = Type.GetType((string)register.Attribute("mapTo") ?? from.AssemblyQualifiedName, true);
                // Config entries come after the code registrations and replace them.
                container.RegisterType(from, to, (string)register.Attribute("name"),
                    string.Equals((string)register.Attribute("lifetime"), "singleton", StringComparison.OrdinalIgnoreCase));
            }
        }
    }
}
