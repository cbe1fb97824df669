/*
 * Tests the assign-services wizard state. Two tests fill an AssignServicesInfo by hand with
 * bookings, service details, set members and required-service links, call
 * RemoveServiceAndDependencies and check what is left. The third test swaps
 * GenericServiceFactory.ComponentLookup for a RealProxy-backed ICatalogService so that
 * RecalculateServices, reached by reflection, reads a fixed catalog answer. That lookup is shared
 * static state, so it is restored in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using talnerex.Portal.WebUI.Wizards.AssignServices;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.Contracts.Portal.DataContracts.Catalog;
using Valnonex.ServiceCatalog.Contracts.ServiceContracts;
using Valnonex.Services.Client;
using ServiceInfoDetail = talnerex.Portal.WebUI.Wizards.ServiceInfoDetail;
using ServiceBookingInfo = talnerex.SPS.Contracts.Portal.DataContracts.ServiceBookingInfo;
using Xunit;

namespace talnerex.Portal.WebUI.Tests
{
    public class AssignServicesInfoTests
    {
        /// <summary>
        /// Created once for the class and shared by all three tests; only their identity matters.
        /// </summary>
        private static readonly Guid Set = Guid.NewGuid(), Mail = Guid.NewGuid(), Archive = Guid.NewGuid(), Office = Guid.NewGuid();

        [Fact]
        public void RemovingASetDropsItsMembersAndWhatTheyRequireButKeepsDirectlySelectedMembers()
        {
            var info = new AssignServicesInfo { Bookings = new List<ServiceBookingInfo>() };
            foreach (Guid id in new[] { Set, Mail, Archive, Office })
            {
                info.Bookings.Add(new ServiceBookingInfo { ServiceID = id });
                info.Services[id] = new ServiceInfoDetail();
            }
            // Set groups Mail and Office, so removing Set reaches both.
            info.ServiceSetServices[Set] = new HashSet<Guid> { Mail, Office };
            // Office is marked as chosen directly, which is why it survives removing Set while
            // Mail does not.
            info.SelectedServicesProccessed.Add(Office);
            // Mail requires Archive: the link is stored under its GetHashKey and Archive is listed
            // as required, so dropping Mail should also drop Archive.
            var required = new MutualServicesInfo { ExcludingServiceID = Mail, ExcludedServiceID = Archive };
            info.RequiredServiceInfos[required.GetHashKey()] = required;
            info.RequiredServices.Add(Archive);

            info.RemoveServiceAndDependencies(Set);

            // Only Office is left: Set itself, its member Mail and Mail's requirement Archive are
            // gone.
            Assert.Equal(new[] { Office }, info.Services.Keys);
            Assert.Single(info.Bookings);
            Assert.Empty(info.RequiredServiceInfos);
            Assert.Empty(info.RequiredServices);
            Assert.Empty(info.ServiceSetServices);
        }

        [Fact]
        public void RemovingAServiceDropsAChainOfRequiredServices()
        {
            var info = new AssignServicesInfo { Bookings = new List<ServiceBookingInfo>() };
            foreach (Guid id in new[] { Mail, Archive, Office })
                info.Bookings.Add(new ServiceBookingInfo { ServiceID = id });
            // The links form a chain Mail to Archive to Office, so removing Mail must follow two
            // steps.
            foreach (var pair in new[] { new[] { Mail, Archive }, new[] { Archive, Office } })
            {
                var required = new MutualServicesInfo { ExcludingServiceID = pair[0], ExcludedServiceID = pair[1] };
                info.RequiredServiceInfos[required.GetHashKey()] = required;
                info.RequiredServices.Add(pair[1]);
            }

            info.RemoveServiceAndDependencies(Mail);

            // All three bookings go, so the removal follows the chain past its first link.
            Assert.Empty(info.Bookings);
            Assert.Empty(info.RequiredServiceInfos);
            Assert.Empty(info.RequiredServices);
        }

        /// <summary>
        /// Stands in for the catalog service: every call on the transparent proxy arrives in
        /// Invoke.
        /// </summary>
        private class CatalogServiceProxy : RealProxy
        {
            private readonly ServicesSearchResponse _response;

            public CatalogServiceProxy(ServicesSearchResponse response) : base(typeof(ICatalogService)) { _response = response; }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                // GetServices returns the canned response; any other method returns null.
                return new ReturnMessage(call.MethodName == "GetServices" ? _response : null, null, 0, call.LogicalCallContext, call);
            }
        }

        [Fact]
        public void RecalculatedServiceTakesItsAdditionalServiceAmountFromTheAdditionalInstallationService()
        {
            var mail = new ServiceData
            {
                Id = Mail,
                Price = 10m,
                AdditionalInstallationCharge = 5m,
                AdditionalInstallationService = new ServiceData { Id = Archive, Price = 30m }
            };
            var catalog = (ICatalogService)new CatalogServiceProxy(new ServicesSearchResponse { Services = new[] { mail }, TotalCount = 1 }).GetTransparentProxy();
            var info = new AssignServicesInfo { Order = new OrderInfo { RecipientID = Guid.NewGuid() } };
            info.DirectServices.Add(Mail);
            // ComponentLookup is static, so the old delegate is kept here and put back in finally;
            // otherwise later tests would still get this catalog.
            Func<Type, object> lookup = GenericServiceFactory.ComponentLookup;
            GenericServiceFactory.ComponentLookup = contract => contract == typeof(ICatalogService) ? catalog : null;
            try
            {
                // The helper is looked up by name in the web assembly and invoked as a static
                // method with the info as its only argument.
                typeof(ServiceInfoDetail).Assembly.GetType("talnerex.Portal.WebUI.Wizards.AssignServicesHelper")
                    .GetMethod("RecalculateServices").Invoke(null, new object[] { info });
            }
            finally
            {
                GenericServiceFactory.ComponentLookup = lookup;
            }

            Assert.Equal(5m, info.Services[Mail].AdditionalInstallationCharge);
            // The charge comes from Mail itself (5), while the additional service amount is the
            // price of its additional installation service Archive (30), not Mail's own 10.
            Assert.Equal(30m, info.Services[Mail].AdditionalServiceAmount);
        }
    }
}
