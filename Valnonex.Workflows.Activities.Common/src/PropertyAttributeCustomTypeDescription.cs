/*
 * Lets selected properties of a type report a replaced set of attributes through TypeDescriptor.
 * The provider wraps its parent provider and hands out a descriptor wrapper. That wrapper asks the
 * parent for the property list, rebuilds each property whose name is listed with attributes merged
 * from the factory, and passes all others through unchanged. The factory is called for each
 * matching property on each request, so every rebuilt descriptor gets its own attribute instances.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace Valnonex.Workflows.Activities.Common
{
    /// <summary>
    /// https://msdn.microsoft.com/den-us/library/ms171819%28v=vs.85%29.aspx
    /// https://social.msdn.microsoft.com/Forums/vstudio/en-US/e02ac221-a271-469d-8a98-a3b8de886914/propertygrid-always-showing-all-action-list-entries-usergrid-example-project?forum=csharpgeneral
    /// </summary>
    internal class PropertyAttributeCustomTypeDescriptor : CustomTypeDescriptor
    {
        /// <summary>
        /// Called once per matching property per GetProperties call; a null result leaves that
        /// property's attributes as they were.
        /// </summary>
        private readonly Func<Attribute[]> _createAttribute;
        /// <summary>
        /// Matched by exact, case-sensitive comparison with PropertyDescriptor.Name.
        /// </summary>
        private readonly string[] _propertyNames;

        public PropertyAttributeCustomTypeDescriptor(ICustomTypeDescriptor parent, Func<Attribute[]> createAttribute, string[] propertyNames)
            : base(parent)
        {
            if (createAttribute == null)
            {
                throw new ArgumentNullException("createAttribute");
            }
            if (propertyNames == null)
            {
                throw new ArgumentNullException("propertyNames");
            }
            _createAttribute = createAttribute;
            _propertyNames = propertyNames;

        }

        public override PropertyDescriptorCollection GetProperties()
        {
            return GetProperties(base.GetProperties());
        }

        /// <summary>
        /// Both overloads let the parent filter first and only then rewrite, so the attribute
        /// filter sees the original attributes, not the replaced ones.
        /// </summary>
        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            return GetProperties(base.GetProperties(attributes));
        }


        private PropertyDescriptorCollection GetProperties(PropertyDescriptorCollection properties)
        {
            var propertyDescriptors = properties.Cast<PropertyDescriptor>().ToArray();// will loads the result & closes the initial collection so we don't change it

            for (int i = 0; i < propertyDescriptors.Length; i++)
            {
                if (_propertyNames.Contains(propertyDescriptors[i].Name)) // only change the attributes for these properties
                {
                    // The descriptor is rebuilt against the runtime type of the owner when there is one,
                    // otherwise against the declared component type.
                    object ownerInstance = GetPropertyOwner(propertyDescriptors[i]);
                    Type owner = ownerInstance != null ? ownerInstance.GetType() : propertyDescriptors[i].ComponentType;
                    propertyDescriptors[i] = TypeDescriptor.CreateProperty(owner, propertyDescriptors[i], UpdateAttributes(propertyDescriptors[i], _createAttribute()));
                }
            }

            return new PropertyDescriptorCollection(propertyDescriptors);
        }

        /// <summary>
        /// For each new attribute, every existing attribute of exactly the same runtime type is
        /// removed before the new one is added. Example: a property marked Browsable(true) and
        /// Category("Data"), with a factory returning Browsable(false), ends up with
        /// Category("Data") and Browsable(false).
        /// </summary>
        private static Attribute[] UpdateAttributes(PropertyDescriptor source, Attribute[] attributes)
        {
            var collection = source.Attributes.Cast<Attribute>().ToList();

            if (attributes != null)
            {
                foreach (var attribute in attributes)
                {
                    var typeToRemove = attribute.GetType();

                    collection.RemoveAll(x => x.GetType() == typeToRemove);

                    collection.Add(attribute);
                }
            }

            return collection.ToArray();
        }
    }

    /// <summary>
    /// Each GetTypeDescriptor call wraps a fresh descriptor from the parent provider with the same
    /// factory and name list. The params array lets names be passed inline, and a null array throws
    /// ArgumentNullException.
    /// </summary>
    public class PropertyAttributeTypeDescriptionProvider : TypeDescriptionProvider
    {
        private readonly Func<Attribute[]> _createAttribute;
        private readonly string[] _propertyNames;

        public PropertyAttributeTypeDescriptionProvider(TypeDescriptionProvider parent, Func<Attribute[]> createAttribute, params string[] propertyNames)
            : base(parent)
        {

            if (createAttribute == null)
            {
                throw new ArgumentNullException("createAttribute");
            }
            if (propertyNames == null)
            {
                throw new ArgumentNullException("propertyNames");
            }
            _createAttribute = createAttribute;
            _propertyNames = propertyNames;
        }

        public override ICustomTypeDescriptor GetTypeDescriptor(Type objectType, object instance)
        {
            return new PropertyAttributeCustomTypeDescriptor(base.GetTypeDescriptor(objectType, instance), _createAttribute, _propertyNames);
        }
    }

}
