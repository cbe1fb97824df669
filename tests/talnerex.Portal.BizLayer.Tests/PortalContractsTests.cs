/*
 * Tests portal data contracts and helper code entirely in memory, without a database: copying a
 * service into a catalog element with or without its prices, the price-data interface view of a
 * service, deep copies of pricing lines and booking trees, payment labels, the where clauses built
 * for catalogs, audiences and searches, prerequisites, the mandatory parts of combined services,
 * and XML and JSON serialization. Each test builds its own objects and calls one helper or
 * instance method, so no test depends on another's fields.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using talnerex.Portal.Common;
using talnerex.Portal.Common.DataContracts;
using talnerex.SPS.Contracts.Portal.DataContracts;
using Xunit;

namespace talnerex.Portal.BizLayer.Tests
{
    public class PortalContractsTests
    {
        // A catalog element copies the service it stands for; without prices the catalog's
        // price data of the element stay.
        [Fact]
        public void InitializeWithoutPrices_KeepsPriceData()
        {
            // The source has price 12 and the element starts at 3, so the price alone shows which
            // of the two initializations ran.
            var source = new ServiceInfo { ID = Guid.NewGuid(), ServiceName = "Mail", Price = 12m, PaymentMethod = PaymentMethod.Recurring };
            var element = new CombinedServiceElementInfo { Price = 3m };

            // ID and name are taken from the source while the price stays at 3; the Initialize
            // call below then overwrites it with 12, which is why the price checks come in this
            // order.
            element.InitializeWithoutPrices(source);
            Assert.Equal(source.ID, element.ID);
            Assert.Equal("Mail", element.ServiceName);
            Assert.Equal(3m, element.Price);

            element.Initialize(source);
            Assert.Equal(12m, element.Price);
            // A combined-service info built from a ServiceInfo whose CombinedServiceType is Bundle
            // reports itself as a combined service.
            Assert.True(new CombinedServiceInfo(new ServiceInfo { CombinedServiceType = CombinedServiceType.Bundle }).IsCombinedService);
        }

        // The price adjustment sets the additional services through IServicePriceData; for a
        // ServiceInfo they are its installation/uninstallation/repair services.
        [Fact]
        public void PriceData_AdditionalServicesMapToServiceObjects()
        {
            var service = new ServiceInfo { InstallationService = new ServiceInfoDetail() };
            // The interface is the same object, and the Same assertion shows the property hands
            // back the service's own InstallationService reference, not a copy.
            IServicePriceData priceData = service;
            Assert.Same(service.InstallationService, priceData.AdditionalInstallationService);

            // Setting through the interface writes back to the service, so null clears
            // InstallationService.
            priceData.AdditionalInstallationService = null;
            Assert.Null(service.InstallationService);
        }

        [Fact]
        public void OrderPricingClone_CopiesTheLines()
        {
            var pricing = new OrderPricingDetails { ServiceDetails = new[] { new ServicePricingDetails { ServiceName = "A" } } };
            // Clone must copy the lines as well as the array: renaming the copy's first line to
            // "B" leaves the original at "A", which a shallow copy would fail.
            var copy = (OrderPricingDetails)pricing.Clone();
            copy.ServiceDetails[0].ServiceName = "B";
            Assert.Equal("A", pricing.ServiceDetails[0].ServiceName);
        }

        [Fact]
        public void SetPaymentLabel_ListsTheCostsThatAreNotZero()
        {
            var service = new ServiceData { PriceCC = "EUR" };
            // The three labels pair with the three amounts in order; the zero second amount drops
            // its "Once" part, and each remaining part shows its amount with two decimals and the
            // PriceCC currency, joined by a comma.
            service.SetPaymentLabel("Yearly", "Once", "Install", 120m, 0m, 5m);
            Assert.Equal("Yearly: 120.00 EUR, Install: 5.00 EUR", service.PaymentLabel);
        }

        [Theory]
        [InlineData(0, "1 = 1")]
        [InlineData(2, "1 = 0")]
        public void ServicesBasicWhere_WithoutCatalogs_DependsOnSelectionMode(int mode, string expected)
        {
            // With no catalogs and an empty catalog id, mode 0 gives the always-true clause and
            // mode 2 the always-false one; other modes are not covered here.
            Assert.Equal(expected, CatalogExpressions.GetServicesBasicWhereExpression(new Guid[0], Guid.Empty, mode));
        }

        [Fact]
        public void CatalogExpressions_RestrictToCatalogsAndAudience()
        {
            Guid catalog = Guid.NewGuid(), user = Guid.NewGuid();
            // With mode 2 and a catalog id given, the clause restricts to that id in quoted IN
            // form, even though a different catalog is in the array.
            Assert.Contains($"IN ('{catalog}')", CatalogExpressions.GetServicesBasicWhereExpression(new[] { Guid.NewGuid() }, catalog, 2));

            // Without the second flag the clause starts with the unrestricted test and never joins
            // AuthorizedUsers; with it the user's id is matched, and an empty user id gives the
            // always-true clause even with the flag set.
            string audience = CatalogExpressions.GetPortfolioAudienceWhereClause(user, false);
            Assert.StartsWith("(IsUnrestricted = 1 OR ", audience);
            Assert.DoesNotContain("AuthorizedUsers", audience);
            Assert.Contains($"AuthorizedUsers.ID = '{user}'", CatalogExpressions.GetPortfolioAudienceWhereClause(user, true));
            Assert.Equal("1 = 1", CatalogExpressions.GetPortfolioAudienceWhereClause(Guid.Empty, true));
            // A single quote in the search text comes back doubled inside a LIKE pattern with % on
            // both sides, so it cannot end the string literal; whitespace-only text gives null
            // instead of a clause.
            Assert.Contains("LIKE '%O''Neil%'", CatalogExpressions.GetServicesSearchExpression("O'Neil"));
            Assert.Null(CatalogExpressions.GetServicesSearchExpression(" "));
        }

        // A service without prerequisites is open to every recipient; with prerequisites a
        // recipient must be given to be checked against them.
        [Fact]
        public void RecipientMeetPrerequisites_WithoutConditionOrRecipient()
        {
            Assert.True(talnerex.Portal.Common.Components.ServicePrerequisites.RecipientMeetPrerequisites(new ServiceData(), Guid.NewGuid()));
            Assert.False(talnerex.Portal.Common.Components.ServicePrerequisites.RecipientMeetPrerequisites(new ServiceData { PrerequisitesAsql = "Name = 'x'" }, Guid.Empty));
        }

        [Fact]
        public void MandatoryServices_AreMandatoryOrPreselectedPartsWithTheirOwn()
        {
            var inner = new CombinedServiceElementInfo { IsMandatory = true };
            var skippedChild = new CombinedServiceElementInfo { IsMandatory = true };
            var parts = new[]
            {
                new CombinedServiceElementInfo { IsPreselected = true, ChildServices = new[] { inner, new CombinedServiceElementInfo() } },
                new CombinedServiceElementInfo { ChildServices = new[] { skippedChild } }
            };

            var result = talnerex.Portal.Common.Components.CombinedServiceHelper.GetCombinedServicesMandatoryServices(parts);
            // The preselected part is taken with its mandatory child only, the optional child is
            // dropped, and the second part is neither mandatory nor preselected, so its mandatory
            // child is skipped too: children count only under a part that is taken.
            Assert.Equal(new[] { parts[0], inner }, result);
        }

        // The contracts go over the REST services as XML and JSON: freshly made ones (enum
        // members at their defaults, the combined-service kind beside the numeric service type)
        // must serialize.
        [Fact]
        public void Contracts_SerializeWithDefaults()
        {
            foreach (object contract in new object[]
            {
                new ServiceInfoDetail { ChildServices = new[] { new CombinedServiceElementInfo() } },
                new ServiceBookingInfo { Service = new ServiceInfo() },
                new CombinedServiceInfo { ServiceType = CombinedServiceType.Set }
            })
            {
                var xml = new DataContractSerializer(contract.GetType());
                var stream = new MemoryStream();
                xml.WriteObject(stream, contract);
                // The stream is rewound so ReadObject starts at the first written byte; the JSON
                // pass only has to write without throwing.
                stream.Position = 0;
                Assert.NotNull(xml.ReadObject(stream));
                new DataContractJsonSerializer(contract.GetType()).WriteObject(new MemoryStream(), contract);
            }
        }

        // Adjustment orders start from a copy of the installed booking; changing the copy must
        // leave the installed booking as it is.
        [Fact]
        public void CloneObject_CopiesTheBookingTree()
        {
            var booking = new ServiceBookingInfo { ServiceName = "Mail", OrderAmount = 2, Service = new ServiceInfo { ID = Guid.NewGuid() }, ChildServices = new[] { new ServiceBookingInfo { OrderAmount = 1 } } };
            // CloneObject copies deeply: the name and the nested service's ID carry over, and the
            // child bookings are new objects, so setting the copy's child amount to 5 leaves the
            // original at 1.
            var copy = talnerex.Portal.Common.DataLayer.DataObjectExtensions.ObjectCloneExtensions.CloneObject(booking);

            Assert.Equal("Mail", copy.ServiceName);
            Assert.Equal(booking.Service.ID, copy.Service.ID);
            copy.ChildServices[0].OrderAmount = 5;
            Assert.Equal(1, booking.ChildServices[0].OrderAmount);
        }

        [Fact]
        public void CurrencyRate_OfTheSameCurrencyIsOne()
        {
            // Currency codes compare without regard to case, so "EUR" against "eur" gives rate 1.
            Assert.Equal(1m, talnerex.Portal.Common.Utility.CurrencyHelper.GetCurrencyRate("EUR", "eur").Rate);
        }
    }
}
