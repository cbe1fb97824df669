/*
 * Describes a resource entry by key, context, prefix and content, which may be plain text or HTML.
 * It can point at another object through ObjectReference and can be copied with Clone.
 */
using System;

namespace Valnonex.Workflows.Activities.Common.Data
{
    public class ResourceDescriptor : ICloneable
    {
        public Guid Key { get; set; }

        public string Context { get; set; }

        public string Value { get; set; }

        public string PlainText { get; set; }

        public string Prefix { get; set; }

        public bool? IsHtml { get; set; }

        public ObjectReference ObjectReference { get; set; }

        /// <summary>
        /// MemberwiseClone makes a shallow copy, so the clone shares the same ObjectReference
        /// instance.
        /// </summary>
        public ResourceDescriptor Clone()
        {
            return MemberwiseClone() as ResourceDescriptor;
        }

        /// <summary>
        /// Uses the first available text in this order: the reference's own text, then PlainText,
        /// then a fixed "&lt;html&gt;" marker for non-empty HTML content, and otherwise an empty
        /// string.
        /// </summary>
        public override string ToString()
        {
            if (ObjectReference != null)
            {
                return ObjectReference.ToString();
            }
            if (!String.IsNullOrEmpty(PlainText))
            {
                return PlainText;
            }
            if (IsHtml.HasValue && IsHtml.Value && !String.IsNullOrEmpty(Value))
            {
                return "<html>";
            }
            return String.Empty;
        }

        object ICloneable.Clone()
        {
            return Clone();
        }
    }
}
