/*
 * Checks that the localization manager asks the XAML component service for the strings of a given
 * version and keeps only the entries of the requested key, with their culture. The service is the
 * transparent proxy of a RealProxy, so every interface call arrives in Invoke as a message. Invoke
 * records the version argument and always answers with the same three resources.
 */
using System;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Valnonex.ServiceRepository.Contracts.DataContracts;
using Valnonex.ServiceRepository.Contracts.ServiceContracts;
using Valnonex.Workflows.Activities.Components;
using Xunit;

namespace Valnonex.Workflows.Activities.Tests
{
    public class MailLocalizationTests
    {
        /// <summary>The host's XAML component service; answers only the version's localized strings.</summary>
        private sealed class XamlComponentServiceProxy : RealProxy
        {
            /// <summary>
            /// Version passed as the first argument of the last call; the test checks that the
            /// manager forwarded its own version.
            /// </summary>
            public Guid AskedVersion;
            public XamlComponentServiceProxy() : base(typeof(IXamlComponentService)) { }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                // Any other method throws, so the test fails if the manager calls anything else on
                // the service.
                if (call.MethodName != "GetComponentVersionLocalizedStrings") throw new NotSupportedException(call.MethodName);
                AskedVersion = (Guid)call.Args[0];
                // Two Body entries, in cultures 9 and 7, and one Subject entry that the manager
                // must filter out.
                var strings = new[]
                {
                    new XamlComponentVersionLocalizedResource { Key = "Body", Culture = 9, Localization = "Dear <b>Ann</b>" },
                    new XamlComponentVersionLocalizedResource { Key = "Subject", Culture = 7, Localization = "Betreff" },
                    new XamlComponentVersionLocalizedResource { Key = "Body", Culture = 7, Localization = "Liebe <b>Ann</b>" }
                };
                // Returns the array as the method's return value, with no out arguments, on the
                // caller's call context.
                return new ReturnMessage(strings, null, 0, call.LogicalCallContext, call);
            }
        }

        [Fact]
        public void MailTexts_AreTheLocalizationsOfTheKeyThatTheHostsServiceKeepsForTheVersion()
        {
            var service = new XamlComponentServiceProxy();
            var version = Guid.NewGuid();

            var localizations = XamlComponentLocalizationManager.GetResourceLocalizations((IXamlComponentService)service.GetTransparentProxy(), version, "Body");

            Assert.Equal(version, service.AskedVersion);
            // Order 9 then 7 is the order the proxy returned, so filtering keeps the service's
            // order.
            Assert.Equal(new[] { "9:Dear <b>Ann</b>", "7:Liebe <b>Ann</b>" }, localizations.Select(l => l.Culture + ":" + l.Localization));
        }
    }
}
