// An example of the engine host's part: the platform's engine host, which starts the background
// engines, is in no part and no registry. It starts as the web start (017's Global.asax) does and
// activates the one engine named on its command line once:
//   EngineHostExample.exe <engine controller type | service contract>
// A name is a full type name or its end after a dot (EscalationManager.Controller, IInventoryDemandsWorker).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using talnerex.LicenseManager.BizLogic.Processing;
using talnerex.SPS.BizLayer.Engines;
using Valnonex.Contracts.Common.Services;
using Valnonex.Hosting.Contracts;

namespace EngineHostExample
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("usage: EngineHostExample <engine controller type | service contract>");
                return 2;
            }
            log4net.Config.XmlConfigurator.Configure();
            List<Assembly> assemblies = ModuleAssemblies();
            Type engine;
            try
            {
                engine = FindEngine(assemblies, args[0]);
            }
            catch (ArgumentException ex)
            {
                Console.WriteLine(ex.Message);
                return 2;
            }
            ContainerFactory.RegisterModules(assemblies);
            // As at the web start, a data engine that cannot start is reported and tried again on first use.
            Run("data engine", BusinessInitializer.IniServiceFramework);
            Run("stored queue work", BizLogicProcessManager.Instance.Resume);
            return Run(engine.FullName, () => Activate(engine)) ? 0 : 1;
        }

        /// <summary>The assemblies in the program's folder.</summary>
        private static List<Assembly> ModuleAssemblies()
        {
            var assemblies = new List<Assembly>();
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll").OrderBy(f => f))
            {
                try
                {
                    assemblies.Add(Assembly.Load(AssemblyName.GetAssemblyName(file)));
                }
                catch (BadImageFormatException)
                {
                    // a native library
                }
            }
            return assemblies;
        }

        /// <summary>The engine controller or service contract with this full name or name end.</summary>
        private static Type FindEngine(IEnumerable<Assembly> assemblies, string name)
        {
            List<Type> found = assemblies.SelectMany(Types)
                .Where(t => (t.FullName == name || t.FullName.EndsWith("." + name, StringComparison.Ordinal)) && (t.IsInterface || IsController(t)))
                .ToList();
            if (found.Count != 1)
                throw new ArgumentException(found.Count == 0
                    ? "No engine controller or service contract is named " + name + "."
                    : name + " names more than one: " + string.Join(", ", found.Select(t => t.FullName)) + ".");
            return found[0];
        }

        private static IEnumerable<Type> Types(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(t => t != null);
            }
        }

        private static bool IsController(Type type) => !type.IsAbstract
            && (typeof(Valnonex.Engines.EngineController).IsAssignableFrom(type) || typeof(talnerex.SPS.Engines.EngineController).IsAssignableFrom(type));

        private static void Activate(Type engine)
        {
            if (engine.IsInterface)
                ((IActivatable)ContainerFactory.Resolver.Get(engine)).Activate();
            else if (typeof(Valnonex.Engines.EngineController).IsAssignableFrom(engine))
                ((Valnonex.Engines.EngineController)Activator.CreateInstance(engine)).Activate(new Valnonex.Engines.Contracts.DataContracts.DTO());
            else
                ((talnerex.SPS.Engines.EngineController)Activator.CreateInstance(engine)).Activate(new talnerex.SPS.Engines.DTO());
        }

        /// <summary>Runs one step and prints how it ended.</summary>
        private static bool Run(string what, Action step)
        {
            Console.WriteLine("run: " + what);
            try
            {
                step();
                Console.WriteLine("end: " + what + " returned");
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("end: " + what + " failed");
                for (Exception e = ex; e != null; e = e.InnerException)
                    Console.WriteLine("  " + e.GetType().FullName + ": " + e.Message);
                return false;
            }
        }
    }
}
