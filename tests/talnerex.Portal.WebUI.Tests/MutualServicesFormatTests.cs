/*
 * Checks MutualServicesInfo. Two reports of the same pair in opposite directions share GetKey but
 * not GetHashKey. Format joins the excluded and excluding names, with the target names in
 * parentheses. FormatExcluding gives the excluding name.
 */
using System;
using System.Collections.Generic;
using talnerex.SPS.Contracts.Portal.DataContracts;
using Xunit;

namespace talnerex.Portal.WebUI.Tests
{
    public class MutualServicesFormatTests
    {
        [Fact]
        public void MutualExclusionReportedBothWaysHasOneKeyAndListsTargets()
        {
            Guid mail = Guid.NewGuid(), archive = Guid.NewGuid();
            var targets = new Dictionary<Guid, string> { { Guid.NewGuid(), "PC1" }, { Guid.NewGuid(), "PC2" } };
            var one = new MutualServicesInfo { ExcludedServiceID = mail, ExcludedServiceName = "Mail", ExcludingServiceID = archive, ExcludingServiceName = "Archive", TargetDisplayNameByID = targets };
            var other = new MutualServicesInfo { ExcludedServiceID = archive, ExcludingServiceID = mail, ExcludingServiceName = "Mail" };

            Assert.Equal(one.GetKey(), other.GetKey());
            Assert.NotEqual(one.GetHashKey(), other.GetHashKey());
            Assert.Equal("Mail - Archive (PC1,PC2)", one.Format());
            Assert.Equal("Mail", other.FormatExcluding());
        }
    }
}
