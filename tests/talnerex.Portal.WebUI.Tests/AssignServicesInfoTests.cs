using System;
using System.Collections.Generic;
using talnerex.Portal.WebUI.Wizards.AssignServices;
using talnerex.SPS.Contracts.Portal.DataContracts;
using ServiceInfoDetail = talnerex.Portal.WebUI.Wizards.ServiceInfoDetail;
using ServiceBookingInfo = talnerex.SPS.Contracts.Portal.DataContracts.ServiceBookingInfo;
using Xunit;

namespace talnerex.Portal.WebUI.Tests
{
    public class AssignServicesInfoTests
    {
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
            // Office is both a set member and selected on its own, so it must survive removing the
            // set.
            info.ServiceSetServices[Set] = new HashSet<Guid> { Mail, Office };
            info.SelectedServicesProccessed.Add(Office);
            // Mail requires Archive, so removing Mail through the set takes Archive along.
            var required = new MutualServicesInfo { ExcludingServiceID = Mail, ExcludedServiceID = Archive };
            info.RequiredServiceInfos[required.GetHashKey()] = required;
            info.RequiredServices.Add(Archive);

            info.RemoveServiceAndDependencies(Set);

            // Only Office remains in Services and Bookings; the requirement, the required list and
            // the set membership are all cleared.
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
            // Mail requires Archive, which requires Office: removal follows the chain to its end
            // and leaves no bookings.
            foreach (var pair in new[] { new[] { Mail, Archive }, new[] { Archive, Office } })
            {
                var required = new MutualServicesInfo { ExcludingServiceID = pair[0], ExcludedServiceID = pair[1] };
                info.RequiredServiceInfos[required.GetHashKey()] = required;
                info.RequiredServices.Add(pair[1]);
            }

            info.RemoveServiceAndDependencies(Mail);

            Assert.Empty(info.Bookings);
            Assert.Empty(info.RequiredServiceInfos);
            Assert.Empty(info.RequiredServices);
        }
    }
}
