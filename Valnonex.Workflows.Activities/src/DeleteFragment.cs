/*
 * Deletes rows of one data definition whose IDs come from resolving the configured object
 * references, using a single Delete call with an ID IN condition. Nothing is written when the list
 * is empty or resolves to no IDs. At design time, CacheMetadata reports an error for an empty list
 * and a warning for any dynamic reference without a filter template.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Activities;
using Valnonex.ServiceRepository.Contracts;
using Valnonex.ServiceRepository.Contracts.Components;
using Valnonex.Workflows.Activities.Common;
using Valnonex.Workflows.Activities.Common.Data;
using Valnonex.Workflows.Contracts;
using ObjectReference = Valnonex.Workflows.Activities.Common.Data.ObjectReference;

namespace Valnonex.Workflows.Activities
{
    [DisplayName("Delete Fragments")]
    public sealed class DeleteFragment : ObjectReferenceActivity
    {
        [RequiredArgument]
        [Category("Input")]
        [DisplayName("Fragment Data Definition")]
        public string SchemaObjectClass { get; set; }

        [Category("Input")]
        [DisplayName("Fragment IDs")]
        public List<ObjectReference> ObjectReferences { get; set; }

        public DeleteFragment()
        {
            DisplayName = "Delete Fragments";
            SchemaObjectClass = String.Empty;
            ObjectReferences = new List<ObjectReference>();
        }

        protected override void Execute(NativeActivityContext context)
        {
            DeleteObjects(context);
        }

        private void DeleteObjects(NativeActivityContext context)
        {
            var executor = context.GetExtension<IExtensionExecutor>();
            var dbProvider = executor.Get<IDbProvider>();
            var objRefs = ObjectReferences.ToList();
            if (!(objRefs.Count > 0)) return;

            ObjectReferenceProcessor processor = CreateObjectReferenceProcessor(context);
            var objIds = processor.GetReferencedObjectIds(ObjectReferences);

            if (objIds.Length == 0) return;

            // Every resolved ID goes into one Delete call on SchemaObjectClass.
            dbProvider.Delete(SchemaObjectClass, Valnonex.Common.AsqlHelper.BuildInCondition("ID", objIds));
        }

        protected override void CacheMetadata(NativeActivityMetadata metadata)
        {
            base.CacheMetadata(metadata);

            if (ObjectReferences == null || ObjectReferences.Count == 0)
            {
                var prop = GetFragmentsPropertyName();
                var err = new System.Activities.Validation.ValidationError(string.Format("Property '{0}' not set.", prop), false, prop);
                metadata.AddValidationError(err);
                return;
            }

            // A dynamic reference with no where expression or an empty template may resolve to
            // every fragment, so it is flagged; the true argument makes this a warning, not an
            // error.
            if (ObjectReferences.Any(r => r is DynamicObjectReference && (((DynamicObjectReference)r).WhereExpression == null || string.IsNullOrEmpty(((DynamicObjectReference)r).WhereExpression.ExpressionTemplate))))
            {
                var prop = GetFragmentsPropertyName();
                var errW = new System.Activities.Validation.ValidationError(string.Format("Filter Expression for property '{0}' is not set, and could lead to removal of all fragments", prop), true, prop);
                metadata.AddValidationError(errW);
            }
        }

        /// <summary>
        /// Used by both validation messages: the DisplayName of ObjectReferences ("Fragment IDs"),
        /// or the property name when the attribute is absent.
        /// </summary>
        private string GetFragmentsPropertyName()
        {
            var prop = GetType().GetProperty("ObjectReferences");
            var displayNameAttr = prop.GetCustomAttributes(typeof(DisplayNameAttribute), true).Cast<DisplayNameAttribute>().FirstOrDefault();
            return displayNameAttr == null ? prop.Name : displayNameAttr.DisplayName;
        }
    }
}
