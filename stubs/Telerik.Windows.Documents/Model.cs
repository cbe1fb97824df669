// Stand-in for Telerik.Windows.Documents.Model (the rich-text document model), which no registry
// serves: a document tree of blocks, paragraphs, spans, tables and inline UI containers.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Markup;

namespace Telerik.Windows.Documents.Model
{
    public abstract class DocumentElement
    {
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DocumentElement Parent { get; internal set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual bool IsCopyable => false;

        protected internal virtual IEnumerable<DocumentElement> GetChildren()
        {
            return Enumerable.Empty<DocumentElement>();
        }

        /// <summary>All descendants of type T, depth first in document order.</summary>
        public IEnumerable<T> EnumerateChildrenOfType<T>() where T : DocumentElement
        {
            foreach (DocumentElement child in this.GetChildren())
            {
                if (child is T match)
                {
                    yield return match;
                }

                foreach (T inner in child.EnumerateChildrenOfType<T>())
                {
                    yield return inner;
                }
            }
        }

        public DocumentElement CreateDeepCopy()
        {
            DocumentElement copy = this.CreateNewElementInstance();
            copy.CopyPropertiesFromOverride(this);
            return copy;
        }

        protected virtual DocumentElement CreateNewElementInstance()
        {
            return (DocumentElement)System.Activator.CreateInstance(this.GetType());
        }

        /// <summary>
        /// This base hook is empty and no class in this stub overrides it, so CreateDeepCopy gives
        /// a fresh element with no text, size, UI element or children, whereas Telerik's
        /// CreateDeepCopy copies the element with its content.
        /// </summary>
        protected virtual void CopyPropertiesFromOverride(DocumentElement fromElement)
        {
        }
    }

    public class DocumentElementCollection<T> : Collection<T> where T : DocumentElement
    {
        private readonly DocumentElement _owner;

        public DocumentElementCollection(DocumentElement owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, T item)
        {
            item.Parent = _owner;
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, T item)
        {
            item.Parent = _owner;
            base.SetItem(index, item);
        }
    }

    public abstract class Block : DocumentElement
    {
    }

    public abstract class Inline : DocumentElement
    {
    }

    public class RadDocument : DocumentElement
    {
        public RadDocument()
        {
            this.Blocks = new DocumentElementCollection<Block>(this);
        }

        public DocumentElementCollection<Block> Blocks { get; }

        protected internal override IEnumerable<DocumentElement> GetChildren() => this.Blocks;
    }

    public class Paragraph : Block
    {
        public Paragraph()
        {
            this.Inlines = new DocumentElementCollection<Inline>(this);
        }

        public DocumentElementCollection<Inline> Inlines { get; }

        protected internal override IEnumerable<DocumentElement> GetChildren() => this.Inlines;
    }

    public class Span : Inline
    {
        public Span()
        {
        }

        public Span(string text)
        {
            this.Text = text;
        }

        public string Text { get; set; }
    }

    public class Table : Block
    {
        public Table()
        {
            this.Rows = new DocumentElementCollection<TableRow>(this);
        }

        public DocumentElementCollection<TableRow> Rows { get; }

        protected internal override IEnumerable<DocumentElement> GetChildren() => this.Rows;
    }

    public class TableRow : DocumentElement
    {
        public TableRow()
        {
            this.Cells = new DocumentElementCollection<TableCell>(this);
        }

        public DocumentElementCollection<TableCell> Cells { get; }

        protected internal override IEnumerable<DocumentElement> GetChildren() => this.Cells;
    }

    public class TableCell : DocumentElement
    {
        public TableCell()
        {
            this.Blocks = new DocumentElementCollection<Block>(this);
        }

        public DocumentElementCollection<Block> Blocks { get; }

        protected internal override IEnumerable<DocumentElement> GetChildren() => this.Blocks;
    }

    /// <summary>
    /// Hosts a WPF element inside the text; in XAML its content is the element.
    /// </summary>
    [ContentProperty("UiElement")]
    public class InlineUIContainer : Inline
    {
        public InlineUIContainer()
        {
        }

        public InlineUIContainer(UIElement uiElement, Size size)
        {
            this.UiElement = uiElement;
            this.Width = size.Width;
            this.Height = size.Height;
        }

        public UIElement UiElement { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }
    }
}
