/*
 * Checks how FinishPage turns a bookings response into the checkout DataTable used to unassign
 * services. The nested Page overrides GetCheckout(DataTable) to keep the table it receives. Build
 * calls the other GetCheckout overload with UninstallationOrderHelper's column definitions, which
 * passes the built table to that override.
 */
using System;
using System.Data;
using talnerex.Portal.Client.Common;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.WebUI.Wizards.UnassignServices;
using talnerex.SPS.Contracts.Portal.DataContracts;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using Xunit;

namespace talnerex.Portal.WebUI.Tests
{
    public class UnassignCheckoutTableTests
    {
        private class Page : FinishPage
        {
            public DataTable Table;

            protected override CheckoutServiceInfo[] GetCheckout(DataTable dataTable)
            {
                Table = dataTable;
                return new CheckoutServiceInfo[0];
            }

            public DataTable Build(BookingsResponseInfo response)
            {
                GetCheckout(response, UninstallationOrderHelper.ColumnDefinitions);
                return Table;
            }
        }

        [Fact]
        public void BookingsBecomeRowsParentBeforeChildWithEmptyIdsAsNull()
        {
            var child = new ServiceBookingInfo { ServiceName = "Archive", ObjectID = Guid.Empty };
            var parent = new ServiceBookingInfo { ServiceName = "Mail", ObjectID = Guid.NewGuid(), ChildServices = new[] { child } };

            DataTable table = new Page().Build(new BookingsResponseInfo { Bookings = new[] { parent } });

            // A parent booking's row comes before the rows of its children.
            Assert.Equal(new object[] { "Mail", "Archive" }, new[] { table.Rows[0]["ServiceName"], table.Rows[1]["ServiceName"] });
            Assert.Equal(typeof(Guid), table.Columns["ItemID"].DataType);
            Assert.Equal(parent.ObjectID, table.Rows[0]["ItemID"]);
            // ItemID is a Guid column: an empty ObjectID becomes DBNull, and a column given no
            // value, such as UnInstallationServiceName, also stays DBNull.
            Assert.Equal(DBNull.Value, table.Rows[1]["ItemID"]);
            Assert.Equal(DBNull.Value, table.Rows[0]["UnInstallationServiceName"]);
        }
    }
}
