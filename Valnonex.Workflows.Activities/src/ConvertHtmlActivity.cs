/*
 * Converts a string between HTML and plain text in one step and writes the result to
 * ConvertedData. FromHtmlToPlainText selects HTML to text; every other Direction value selects
 * text to HTML.
 */
using System.Activities;
using System.ComponentModel;
using Valnonex.Common.Html;

namespace Valnonex.Workflows.Activities
{
    [DisplayName("Convert Html")]
    [Description("An activity that converts plain text to HTML or HTML to plain text.")]
    public class ConvertHtmlActivity : NativeActivity
    {
        [Category("Input")]
        [RequiredArgument]
        public InArgument<string> Data { get; set; }

        [Category("Input")]
        [RequiredArgument]
        [DisplayName("Convert Direction")]
        public ConvertDirection Direction { get; set; }

        [Category("Output")]
        [RequiredArgument]
        [DisplayName("Converted Data")]
        public OutArgument<string> ConvertedData { get; set; }

        public ConvertHtmlActivity()
        {
            DisplayName = "Convert Html";
        }

        protected override void Execute(NativeActivityContext context)
        {
            var data = Data.Get(context);
            string convertedData;

            // Only this value selects HTML to plain text; any other enum value falls to the
            // plain-text-to-HTML branch.
            if (Direction == ConvertDirection.FromHtmlToPlainText)
            {
                convertedData = HtmlConverter.ConvertHtmlToPlainText(data);
            }
            else
            {
                convertedData = HtmlConverter.ConvertPlainTextToHtml(data);
            }

            ConvertedData.Set(context, convertedData);
        }
    }
}
