/*
 * Tests how HTML is prepared for mail: RichEditorTranslator moves CSS rules into inline style
 * attributes and removes the editor's marker comments. It also checks which CLR type DynamicColumn
 * maps each attribute type to, an XML round trip of ObjectExpressionParameter with a type name
 * that does not resolve, and how DataTypeManager finds the item type of a collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Valnonex.Contracts.Platform.Schema.DataContracts;
using Valnonex.Workflows.Activities.Common.Data;
using Valnonex.Workflows.Activities.Common.Data.DynamicTable;
using Valnonex.Workflows.Activities.Common.Managers;
using Xunit;

namespace Valnonex.Workflows.Activities.Common.Tests
{
    public class MailHtmlTests
    {
        /// <summary>
        /// A class rule in a style element and a paragraph wrapped in InlineUIContainer marker
        /// comments.
        /// </summary>
        private const string Html = "<html><head><style type=\"text/css\">.c { color: red; }</style></head><body><!--{InlineUIContainer}--><p class=\"c\">x</p><!--{/InlineUIContainer}--></body></html>";

        [Fact]
        public void NormalizedMailHtmlHasInlineCssAndNoMarkers()
        {
            string mail = RichEditorTranslator.NormalizeHtml(Html);

            // NormalizeHtml both inlines the rule and removes the marker comments.
            Assert.Contains("style=\"color: red", mail);
            Assert.DoesNotContain("InlineUIContainer", mail);
        }

        [Fact]
        public void StyleElementStaysOnlyWhenAsked()
        {
            // MoveCssInline keeps the style element and the WithoutStyles variant removes it.
            // Input without a style element comes back unchanged.
            Assert.Contains("<style", RichEditorTranslator.MoveCssInline(Html));
            Assert.DoesNotContain("<style", RichEditorTranslator.MoveCssInlineWithoutStyles(Html));
            Assert.Equal("<p class=\"c\">x</p>", RichEditorTranslator.MoveCssInline("<p class=\"c\">x</p>"));
        }

        [Theory]
        [InlineData(AttributeType.Currency, typeof(decimal))]
        [InlineData(AttributeType.ExpressionGuidType, typeof(Guid))]
        [InlineData(AttributeType.DateType, typeof(DateTime))]
        [InlineData(AttributeType.BlobType, null)]
        public void ColumnTypeFollowsAttributeType(AttributeType attributeType, Type expected)
        {
            // BlobType has no column type and gives null.
            Assert.Equal(expected, new DynamicColumn { AttributeType = attributeType }.ColumnType);
        }

        [Fact]
        public void ParameterKeepsATypeNameThatCannotBeResolvedYet()
        {
            var serializer = new XmlSerializer(typeof(ObjectExpressionParameter));
            var writer = new StringWriter();
            // Neither the type nor the assembly in this name exists in the test process, yet the
            // string is kept word for word through serialization.
            serializer.Serialize(writer, new ObjectExpressionParameter { Name = "p", TypeName = "Custom.Ticket, Custom.Model" });

            var read = (ObjectExpressionParameter)serializer.Deserialize(new StringReader(writer.ToString()));

            Assert.Equal("Custom.Ticket, Custom.Model", read.TypeName);
        }

        /// <summary>
        /// Lists, arrays and IEnumerable&lt;T&gt; give their item type. A string is not treated as
        /// a collection, and List&lt;object&gt; gives null.
        /// </summary>
        [Theory]
        [InlineData(typeof(List<int>), typeof(int))]
        [InlineData(typeof(Guid[]), typeof(Guid))]
        [InlineData(typeof(IEnumerable<string>), typeof(string))]
        [InlineData(typeof(string), null)]
        [InlineData(typeof(List<object>), null)]
        public void ListParametersAreKnownByTheirItemType(Type parameterType, Type expected)
        {
            Assert.Equal(expected, DataTypeManager.Instance.EvaluateCollectionItem(parameterType));
        }
    }
}
