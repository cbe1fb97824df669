/*
 * Tests ServiceExecutor, which resolves a service from an IDependencyResolver and runs a delegate
 * on it. Its ExecuteRest variants also enter the system data context of IDbProvider around the
 * call, leave it even when the delegate throws, and still run when no provider is registered. Also
 * checks that WorkflowContextScopeBase switches the thread principal and cultures to the
 * workflow's for its lifetime, and that LogManager.Log exists without host setup. The fakes are a
 * dictionary resolver, a greeter that records whether the context was active, and a RealProxy that
 * implements IDbProvider.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Security.Principal;
using System.Threading;
using Valnonex.Hosting.Contracts;
using Valnonex.ServiceModel.Hosting;
using Valnonex.ServiceRepository.Contracts.Components;
using Valnonex.Workflows.Contracts;
using Xunit;

namespace Valnonex.Workflows.Activities.Tests
{
    public class ExtensionExecutorTests
    {
        public interface IGreeter { string Greet(string name); }

        private sealed class Greeter : IGreeter
        {
            public bool InSystemContext;
            /// <summary>
            /// Returns false by default, so in the plain Execute test the greeter reports no system
            /// context.
            /// </summary>
            public Func<bool> SystemContextActive = () => false;
            /// <summary>
            /// Samples SystemContextActive at call time, so InSystemContext shows the state during
            /// the delegate, not after it.
            /// </summary>
            public string Greet(string name) { InSystemContext = SystemContextActive(); return "Hello " + name; }
        }

        private sealed class Resolver : IDependencyResolver
        {
            public readonly Dictionary<Type, object> Services = new Dictionary<Type, object>();
            public T Get<T>() => (T)Get(typeof(T));
            /// <summary>
            /// An unregistered type throws InvalidOperationException, and this is what
            /// Execute&lt;IDisposable&gt; surfaces. TryGet returns null instead.
            /// </summary>
            public object Get(Type type) { object o; if (Services.TryGetValue(type, out o)) return o; throw new InvalidOperationException("not registered: " + type.Name); }
            public T TryGet<T>() where T : class { object o; Services.TryGetValue(typeof(T), out o); return (T)o; }
        }

        /// <summary>An IDbProvider whose system data context is seen through Active.</summary>
        private sealed class DbProviderProxy : RealProxy
        {
            /// <summary>
            /// True from SetSystemDataContext until the returned scope is disposed. Entered counts
            /// how often the context was entered.
            /// </summary>
            public bool Active;
            public int Entered;
            public DbProviderProxy() : base(typeof(IDbProvider)) { }

            /// <summary>
            /// Answers only SetSystemDataContext; any other IDbProvider call throws
            /// NotSupportedException. The reply returns a Scope whose Dispose resets Active, with
            /// no out arguments.
            /// </summary>
            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                if (call.MethodName != "SetSystemDataContext") throw new NotSupportedException(call.MethodName);
                Active = true;
                Entered++;
                return new ReturnMessage(new Scope(() => Active = false), null, 0, call.LogicalCallContext, call);
            }
        }

        private sealed class Scope : IDisposable
        {
            private readonly Action _end;
            public Scope(Action end) { _end = end; }
            public void Dispose() { _end(); }
        }

        [Fact]
        public void Execute_RunsTheActionOnTheContainersService()
        {
            var greeter = new Greeter();
            var resolver = new Resolver();
            resolver.Services[typeof(IGreeter)] = greeter;
            var executor = new ServiceExecutor(resolver);

            // The delegate result is returned, and each overload as well as Get receives the same
            // registered instance. No system context is entered.
            Assert.Equal("Hello Ann", executor.Execute<IGreeter, string>(g => g.Greet("Ann")));
            IGreeter used = null;
            executor.Execute<IGreeter>(g => used = g);
            Assert.Same(greeter, used);
            Assert.Same(greeter, executor.Get<IGreeter>());
            Assert.False(greeter.InSystemContext);
            Assert.Throws<InvalidOperationException>(() => executor.Execute<IDisposable>(d => d.Dispose()));
        }

        [Fact]
        public void ExecuteRest_RunsInsideTheSystemDataContextAndLeavesIt()
        {
            var db = new DbProviderProxy();
            var greeter = new Greeter { SystemContextActive = () => db.Active };
            var resolver = new Resolver();
            resolver.Services[typeof(IGreeter)] = greeter;
            // The transparent proxy is registered, because only the proxy can be cast to
            // IDbProvider.
            resolver.Services[typeof(IDbProvider)] = db.GetTransparentProxy();
            var executor = new ServiceExecutor(resolver);

            Assert.Equal("Hello Bo", executor.ExecuteRest<IGreeter, string>(g => g.Greet("Bo")));
            // The greeter saw Active as true during its call, and afterwards the context has been
            // left.
            Assert.True(greeter.InSystemContext);
            Assert.False(db.Active);

            Assert.Throws<ArgumentException>(() => executor.ExecuteRest<IGreeter>(g => { throw new ArgumentException(); }));
            Assert.False(db.Active);
            // The throwing delegate's exception passes through and the context is still left.
            // Entered is 2, once per ExecuteRest call.
            Assert.Equal(2, db.Entered);
        }

        [Fact]
        public void ExecuteRest_WithoutDataProvider_StillRuns()
        {
            var resolver = new Resolver();
            resolver.Services[typeof(IGreeter)] = new Greeter();
            string result = null;
            // No IDbProvider is registered here, and the delegate still runs.
            new ServiceExecutor(resolver).ExecuteRest<IGreeter>(g => result = g.Greet("Cy"));
            Assert.Equal("Hello Cy", result);
        }

        private sealed class Context : IWorkflowContext
        {
            public IPrincipal Principal { get; set; }
            public Guid ParentProcessId { get; set; }
            public string CultureName { get; set; }
            public IObjectReference[] RelatedObjects { get; set; }
            public IWorkflowArgument[] InputArguments { get; set; }
        }

        private sealed class Extention : IWorkflowContextExtention
        {
            public Guid ProcessId { get; set; }
            public IWorkflowComponentDescriptor ComponentDescriptor { get; set; }
            public IDictionary<string, object> Data { get; set; }
            public IWorkflowContext CurrentContext { get; set; }
        }

        [Fact]
        public void ContextScope_RunsAsTheWorkflowsPrincipalAndCulture_UntilDisposed()
        {
            var principal = new GenericPrincipal(new GenericIdentity("wf-user"), new string[0]);
            var extention = new Extention { ProcessId = Guid.NewGuid(), CurrentContext = new Context { Principal = principal, CultureName = "de-DE" } };
            // The thread's principal and cultures are saved to check that disposal restores them.
            IPrincipal before = Thread.CurrentPrincipal;
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            CultureInfo uiCulture = Thread.CurrentThread.CurrentUICulture;

            using (var scope = new WorkflowContextScopeBase(extention))
            {
                // Inside the scope the thread uses the workflow principal, and both the culture
                // and the UI culture become de-DE.
                Assert.Same(principal, Thread.CurrentPrincipal);
                Assert.Equal("de-DE", Thread.CurrentThread.CurrentCulture.Name);
                Assert.Equal("de-DE", Thread.CurrentThread.CurrentUICulture.Name);
                Assert.Equal(extention.ProcessId, scope.Extention.ProcessId);
            }

            // Disposing the scope puts back the principal and cultures saved before it.
            Assert.Same(before, Thread.CurrentPrincipal);
            Assert.Equal(culture, Thread.CurrentThread.CurrentCulture);
            Assert.Equal(uiCulture, Thread.CurrentThread.CurrentUICulture);

            // A context without principal or culture leaves the thread's own.
            using (new WorkflowContextScopeBase(new Extention { CurrentContext = new Context() }))
            {
                Assert.Same(before, Thread.CurrentPrincipal);
                Assert.Equal(culture, Thread.CurrentThread.CurrentCulture);
            }
        }

        [Fact]
        public void LogManager_HasALogWithoutHostRegistration()
        {
            // Log is non-null even though no host registered anything.
            Assert.NotNull(LogManager.Log);
        }
    }
}
