/*
 * Tests the dependency container setup. TestRegistrator registers a greeter in code and loads
 * further registrations from a module config file. ContainerFactory.Register runs it, after which
 * the types resolve both through ServiceLocator.Current and through ContainerFactory.Resolver.
 * Other tests cover unregistered contracts, a named configuration provider registration and
 * CacheDefault. ContainerFactory and ServiceLocator are static, so registrations made in one test
 * remain visible to the others.
 */
using System;
using System.IO;
using Valnonex.Common;
using Valnonex.Common.Collections;
using Valnonex.Common.Configuration;
using Valnonex.Hosting.Contracts;
using Valnonex.Hosting.Contracts.DependencyResolver;
using Xunit;

namespace Valnonex.Common.Tests
{
    public interface IGreeter { string Greet(); }
    public class Greeter : IGreeter { public string Greet() => "hello"; }
    public class OtherGreeter : IGreeter { public string Greet() => "other"; }
    public interface IModuleService { }
    public class ModuleService : IModuleService { }

    /// <summary>
    /// ContainerFactory.Register calls Register. LoadModuleConfig reads the named file, which the
    /// test writes just before registering.
    /// </summary>
    public class TestRegistrator : DependencyRegistratorBase, IDependencyRegistrator
    {
        public void Register(IDependencyContainer container, IDependencyResolver resolver)
        {
            container.RegisterType<IGreeter, Greeter>();
            LoadModuleConfig(container, "Tests.module.config");
        }
    }

    public class HostingTests
    {
        [Fact]
        public void RegisteredModuleResolvesThroughServiceLocatorAndResolver()
        {
            // The file is written beside the test assembly so the bare name passed to
            // LoadModuleConfig can be found.
            string config = Path.Combine(Path.GetDirectoryName(typeof(HostingTests).Assembly.Location), "Tests.module.config");
            // Assembly-qualified names let the config resolve both types; the singleton lifetime
            // is why the two lookups below return the same instance.
            File.WriteAllText(config, "<module><register type=\"" + typeof(IModuleService).AssemblyQualifiedName
                + "\" mapTo=\"" + typeof(ModuleService).AssemblyQualifiedName + "\" lifetime=\"singleton\" /></module>");
            try
            {
                ContainerFactory.Register(new TestRegistrator());
            }
            finally
            {
                // The file is only needed during registration and is deleted even if Register
                // throws.
                File.Delete(config);
            }

            Assert.Equal("hello", ServiceLocator.Current.GetInstance<IGreeter>().Greet());
            Assert.IsType<Greeter>(ContainerFactory.Resolver.Get(typeof(IGreeter)));
            Assert.Same(ServiceLocator.Current.GetInstance<IModuleService>(), ContainerFactory.Resolver.Get<IModuleService>());
            // The resolver itself is expected to be registered, so the locator hands out the same
            // object.
            Assert.Same(ContainerFactory.Resolver, ServiceLocator.Current.GetInstance<IDependencyResolver>());

            // overwrite = false keeps the standing registration.
            ContainerFactory.Container.RegisterType<IGreeter, OtherGreeter>(false);
            Assert.Equal("hello", ContainerFactory.Resolver.Get<IGreeter>().Greet());
        }

        [Fact]
        public void UnregisteredContractThrowsFromLocatorAndIsNullFromTryGet()
        {
            Assert.ThrowsAny<Exception>(() => ServiceLocator.Current.GetInstance<IFormattable>());
            // Unlike GetInstance, TryGet signals a missing registration with null.
            Assert.Null(ContainerFactory.Resolver.TryGet<IFormattable>());
        }

        [Fact]
        public void DataLayerConfigurationUsesTheNamedRegistration()
        {
            // The final true overwrites any registration under this name, and
            // ConfigurationProviderDataLayer is expected to look the provider up by that name.
            ContainerFactory.Container.RegisterType(typeof(IConfigurationProvider), typeof(EmptyConfigurationProvider), "talnerex.sps.datalayer.dll.config", true);
            Assert.IsType<EmptyConfigurationProvider>(ConfigurationProviderResolver.ConfigurationProviderDataLayer);
        }

        [Fact]
        public void CacheDefaultUsesTheContainersCacheProvider()
        {
            CacheDefault cache = CacheDefault.Instance;
            Assert.Equal("first", cache.AddOrGetExisting("k1", "first"));
            // A second add for the same key keeps and returns the first value.
            Assert.Equal("first", cache.AddOrGetExisting("k1", "second"));
            Assert.True(cache.Contains("k1"));
            cache.Remove("k1");
            // The indexer gives null for a removed key instead of throwing.
            Assert.Null(cache["k1"]);
        }
    }
}
