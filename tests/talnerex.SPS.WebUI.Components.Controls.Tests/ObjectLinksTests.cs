/*
 * Checks that a linkage list item, made of a type ID and object IDs separated by semicolons, opens
 * the first object and stores the list in the session cache so the property dialog can step
 * through it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using talnerex.SPS.BizLayer.LinkedObject;
using talnerex.SPS.Utility.SessionManager;
using Xunit;

namespace talnerex.SPS.WebUI.Components.Controls.Tests
{
    public class ObjectLinksTests
    {
        [Fact]
        public void LinkList_OpensTheFirstObjectAndStoresTheListForStepping()
        {
            Guid typeId = Guid.NewGuid(), first = Guid.NewGuid(), second = Guid.NewGuid();

            // The list holds first, an entry that is not a GUID, second and first again; only
            // first and second remain, so Count is 2.
            RelatedObjectHolderResult res = new LinkageListLinkedObject(
                new LinkedObjectItem(typeId, first + ";no-id;" + second + ";" + first)).Load();

            // No search tab is chosen for a linkage list, so SearchTab is Guid.Empty.
            Assert.Equal(Guid.Empty, res.SearchTab);
            Assert.Equal(first, res.RelatedResult.ObjectId);
            Assert.Equal(typeId, res.RelatedResult.TypeId);
            Assert.Equal(2, res.RelatedResult.Count);
            // the property dialog steps through the list stored under ASQLSessionID
            ASQLItem stored = CacheManager<Dictionary<Guid, ASQLItem>, Guid, ASQLItem>.GetValue("SearchCriteria", res.RelatedResult.SessionId);
            // The stored item holds the object IDs as a list rather than an expression.
            Assert.False(stored.UseExpression);
            Assert.Equal(new[] { first, second }, stored.ObjectsData.Select(o => o.ObjectId));
        }
    }
}
