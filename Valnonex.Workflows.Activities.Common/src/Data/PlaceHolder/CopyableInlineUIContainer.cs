/*
 * Copyable inline UI container for placeholders. On copy, the document model creates an empty
 * instance through CreateNewElementInstance and then copies the source's UI element reference,
 * width and height onto it.
 */
using System.Windows;

using Telerik.Windows.Documents.Model;


namespace Valnonex.Workflows.Activities.Common.Data.PlaceHolder
{
    public class CopyableInlineUIContainer : InlineUIContainer
    {
        public CopyableInlineUIContainer()
        {
        }

        public CopyableInlineUIContainer(UIElement uiElement, Size size) :
            base(uiElement, size)
        {
        }

        public override bool IsCopyable => true;

        protected override DocumentElement CreateNewElementInstance()
        {
            return new CopyableInlineUIContainer();
        }

        protected override void CopyPropertiesFromOverride(DocumentElement fromElement)
        {
            // Throws if the source is not this type. The copy shares the same UI element instance.
            var container = (CopyableInlineUIContainer)fromElement;
            this.UiElement = container.UiElement;
            this.Width = container.Width;
            this.Height = container.Height;
        }
    }
}
