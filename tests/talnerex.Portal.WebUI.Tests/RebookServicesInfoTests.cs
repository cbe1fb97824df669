/*
 * Checks how RebookServicesInfo combines its lists of bookings to rebook, and the service names it
 * looks up from a booking relation.
 */
using System;
using System.Collections.Generic;
using talnerex.Portal.WebUI.Wizards.RebookServices;
using Xunit;

namespace talnerex.Portal.WebUI.Tests
{
    public class RebookServicesInfoTests
    {
        private static readonly Guid A = Guid.NewGuid(), B = Guid.NewGuid(), C = Guid.NewGuid();

        [Fact]
        public void AllBookingsAreTheSelectedOnesThenTheNewAdditionalOnes()
        {
            var info = new RebookServicesInfo();
            info.BookingsObjectID.AddRange(new[] { A, B });
            info.AdditionalBookingsToRebook.AddRange(new[] { B, C, C });

            // Selected A and B come first, then each additional id not yet listed, once only; B
            // and the second C are dropped.
            Assert.Equal(new[] { A, B, C }, info.GetAllBookingsID());

            info.BookingsObjectID = null;
            // A null list of selected bookings gives an empty result, and the additional ids are
            // left out as well.
            Assert.Empty(info.GetAllBookingsID());
        }

        [Fact]
        public void ServiceNamesFollowTheRelationAndSkipUnknownBookings()
        {
            var relation = new Dictionary<Guid, List<Guid>> { { A, new List<Guid> { B, C } }, { C, null } };
            var names = new Dictionary<Guid, string> { { A, "Mail" }, { B, "Archive" } };
            List<string> serviceNames, relatedNames;

            new RebookServicesInfo().FillBookingsServiceNameFromRelation(relation, names, out serviceNames, out relatedNames);

            // C is a key with a null list and no name, so it adds nothing to either list.
            Assert.Equal(new[] { "Mail" }, serviceNames);
            Assert.Equal(new[] { "Archive" }, relatedNames);
        }
    }
}
