/*
 * Tests LocalizedResourceSet through a small subclass that hands out a collection and a single
 * resource by key. Resources are created on first access and cached per key. A later change to the
 * set's SupportedCultures reaches every resource already handed out, and the localizations inside
 * them. The set also survives a DataContractSerializer round trip.
 */
using System.IO;
using System.Runtime.Serialization;
using Valnonex.ServiceRepository.Contracts.DataContracts;
using Xunit;

namespace Valnonex.ServiceRepository.Contracts.Tests
{
    public class LocalizedResourceTests
    {
        /// <summary>
        /// The DataContract attribute lets DataContractSerializer write this subclass in the last
        /// test.
        /// </summary>
        [DataContract]
        private class TextSet : LocalizedResourceSet
        {
            public TextSet(int[] cultures) : base(cultures) { }

            /// <summary>
            /// Every access asks the base set for key "Steps", and the first test shows that
            /// repeated access returns the same instance.
            /// </summary>
            public LocalizedResourceCollection<string, StringResourceLocalization> Steps => GetResourceCollection<string, StringResourceLocalization>("Steps");

            public LocalizedResource<string, StringResourceLocalization> Title => GetResource<string, StringResourceLocalization>("Title");

            /// <summary>
            /// Requests any key with an int key type. It is used to show that a key already created
            /// with other type arguments throws InvalidCastException.
            /// </summary>
            public LocalizedResourceCollection<int, StringResourceLocalization> Other(string key) => GetResourceCollection<int, StringResourceLocalization>(key);
        }

        /// <summary>
        /// Reads the cultures through ILocalizedResource, so one helper serves collections, single
        /// resources and their localization lists.
        /// </summary>
        private static int[] Cultures(ILocalizedResource resource) => resource.SupportedCultures;

        [Fact]
        public void NewCulturesReachEveryCollectionAndResource()
        {
            var set = new TextSet(new[] { 1031 });
            var steps = set.Steps;
            var title = set.Title;
            Assert.Same(steps, set.Steps);

            // The culture list is replaced only after steps and title were handed out, so the
            // asserts below check that the change is pushed to them.
            set.SupportedCultures = new[] { 1031, 1033 };

            Assert.Equal(new[] { 1031, 1033 }, Cultures(steps));
            Assert.Equal(new[] { 1031, 1033 }, Cultures(title));
            Assert.Equal(new[] { 1031, 1033 }, Cultures(title.ResourceLocalizations));
        }

        [Fact]
        public void CulturesAssignedLaterReachAResourceMadeWithoutCultures()
        {
            // A set may be built with null cultures; a list assigned later still reaches the
            // resource.
            var set = new TextSet(null);
            var title = set.Title;

            set.SupportedCultures = new[] { 1033 };

            Assert.Equal(new[] { 1033 }, Cultures(title));
        }

        [Fact]
        public void KeyReusedWithOtherTypesFails()
        {
            var set = new TextSet(new[] { 1033 });
            Assert.NotNull(set.Steps);
            Assert.Throws<System.InvalidCastException>(() => set.Other("Steps"));
        }

        [Fact]
        public void DeserializedSetStillHandsOutCollections()
        {
            var serializer = new DataContractSerializer(typeof(TextSet));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, new TextSet(new[] { 1033 }));
                stream.Position = 0;
                var read = (TextSet)serializer.ReadObject(stream);
                Assert.Equal(new[] { 1033 }, read.SupportedCultures);
                // A collection handed out by the deserialized set still gets the set's cultures.
                Assert.Equal(new[] { 1033 }, Cultures(read.Steps));
            }
        }
    }
}
