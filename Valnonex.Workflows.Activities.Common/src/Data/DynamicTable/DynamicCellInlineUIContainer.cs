/*
 * Inline UI container for dynamic table cells that reports itself as copyable. When the document
 * model copies it, a blank instance is created and then given the source's UI element, width and
 * height.
 */
using System.Windows;

using Telerik.Windows.Documents.Model;


namespace Valnonex.Workflows.Activities.Common.Data.DynamicTable
{
    public class DynamicCellInlineUIContainer : InlineUIContainer
    {
        public DynamicCellInlineUIContainer()
        {
        }

        public DynamicCellInlineUIContainer(UIElement uiElement, Size size) :
            base(uiElement, size)
        {
        }

        public override bool IsCopyable => true;

        protected override DocumentElement CreateNewElementInstance()
        {
            return new DynamicCellInlineUIContainer();
        }

        protected override void CopyPropertiesFromOverride(DocumentElement fromElement)
        {
            // The cast throws if the source is another container type. The UI element reference is
            // shared with the copy, not cloned.
            var container = (DynamicCellInlineUIContainer)fromElement;
            this.UiElement = container.UiElement;
            this.Width = container.Width;
            this.Height = container.Height;
        }
    }
}
