/*
 * Checks that ActivityAjaxService asks the registered IActivityService for a quick call template
 * when the id text is a readable Guid, and returns the result unchanged. The text "undefined"
 * gives null without calling the service. ActivityServiceProxy stands in for the service through a
 * RealProxy: it logs each method name with its first argument and returns one fixed result.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using talnerex.ServiceManager.Client;
using Valnonex.Contracts.ServiceManagement.DataContracts;
using Valnonex.Contracts.ServiceManagement.ServiceContracts;
using Valnonex.Hosting.Contracts;
using Xunit;

namespace talnerex.Portal.UI.Tests
{
    public class SupportFormsTests
    {
        private class ActivityServiceProxy : RealProxy
        {
            public readonly List<string> Calls = new List<string>();
            private readonly object _result;

            public ActivityServiceProxy(object result) : base(typeof(IActivityService)) { _result = result; }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                Calls.Add(call.MethodName + " " + call.GetArg(0));
                // The same object comes back for every method, which lets the test check identity
                // with Assert.Same.
                return new ReturnMessage(_result, null, 0, call.LogicalCallContext, call);
            }
        }

        [Fact]
        public void QuickCallChosenInIncidentForm_ComesFromTheActivityService_UnreadableIdsAskNothing()
        {
            var info = new QuickCallTemplateInfo { Summary = "Printer jams", Impact = 2 };
            var proxy = new ActivityServiceProxy(info);
            ContainerFactory.Container.RegisterInstance<IActivityService>((IActivityService)proxy.GetTransparentProxy());
            Guid quickCall = Guid.NewGuid();

            Assert.Same(info, ActivityAjaxService.GetQuickCallTemplateInfo(quickCall.ToString()));
            Assert.Null(ActivityAjaxService.GetCategoryInfo("undefined"));
            Assert.Equal(new[] { "GetQuickCallTemplateInfo " + quickCall }, proxy.Calls);
        }
    }
}
