/*
 * Provides shared helpers for design-time validation of workflow activities. ValidateActivity
 * scans an activity's public properties and records a "required" error for each RequiredArgument
 * property that holds null or an empty string. Each error message uses the property's DisplayName
 * when one is present. The metadata is passed boxed as ValueType, so one code path serves both
 * NativeActivityMetadata and CodeActivityMetadata; any other type raises NotSupportedException.
 * Subclasses implement Validate to run their own check.
 */
using System;
using System.Activities;
using System.Activities.Statements;
using System.Activities.Validation;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Valnonex.Workflows.Activities.Common.Data;
using Microsoft.VisualBasic.Activities;

namespace Valnonex.Workflows.Activities.Validation
{
    internal abstract class ValidationBase
    {
        /// <summary>
        /// Implemented by each concrete check; VariableValidation returns false after adding an
        /// error to the metadata.
        /// </summary>
        public abstract bool Validate();

        // Helper-method to include a ValidationError to Matadata
        public static void AddPropertyValidationError(ValueType metadata, PropertyInfo propertyInfo)
        {
            string propertyName = GetPropertyName(propertyInfo);
            PrepareValidationError(metadata, propertyName, string.Format("Property '{0}' is required.", propertyName));
        }

        /// <summary>
        /// Used when a value, such as a variable name, cannot be found; the message names both the
        /// value and the property.
        /// </summary>
        public static void AddValueValidationError(ValueType metadata, PropertyInfo propertyInfo, string value)
        {
            string propertyName = GetPropertyName(propertyInfo);
            PrepareValidationError(metadata, propertyName,
                string.Format("'{0}' is not found for Property '{1}'.", value, propertyName));
        }

        private static void PrepareValidationError(ValueType metadata, string propertyName, string validateingMessage)
        {
            // The false argument marks this as an error rather than a warning, and propertyName
            // ties the error to that property in the designer.
            var validationError = new ValidationError(validateingMessage, false, propertyName);
            if (metadata is NativeActivityMetadata)
            {
                ((NativeActivityMetadata)(object)metadata).AddValidationError(validationError);
            }
            else if (metadata is CodeActivityMetadata)
            {
                ((CodeActivityMetadata)(object)metadata).AddValidationError(validationError);
            }
            else
            {
                throw new NotSupportedException(string.Format("Metadata type is {0}. But supported only NativeActivityMetadata and CodeActivityMetadata types.",
                    metadata.GetType()));
            }
        }

        //Gets a Property name for better UI representation in Error messages
        private static string GetPropertyName(PropertyInfo propertyInfo)
        {
            // The first DisplayName attribute wins, and without one the raw property name is used;
            // for example, Title on SendPushNotificationActivity is reported as "Alert Title".
            DisplayNameAttribute dna = propertyInfo.GetCustomAttributes(typeof(DisplayNameAttribute), true).Cast<DisplayNameAttribute>().FirstOrDefault();
            return dna == null ? propertyInfo.Name : dna.DisplayName;
        }

        internal static void ValidateActivity(Activity activity, ValueType metadata)
        {
            // GetProperties without binding flags returns only public properties, so non-public
            // required members are not checked.
            foreach (var propertyInfo in activity.GetType().GetProperties())
            {
                if (propertyInfo.GetCustomAttributes(typeof(RequiredArgumentAttribute), true).Any())
                {
                    object propertyValue = (propertyInfo.GetValue(activity, null));
                    // A whitespace-only string passes this check, and so does any other non-null
                    // value, such as an empty list.
                    if (propertyValue == null || (propertyValue is string && string.IsNullOrEmpty((string)propertyValue)))
                    {
                        AddPropertyValidationError(metadata, propertyInfo);
                    }

                    // A ResourceDescriptor counts as missing when its text form is empty, even
                    // though the object itself exists.
                    var propertyResourceDescriptor = propertyValue as ResourceDescriptor;
                    if (propertyResourceDescriptor != null && string.IsNullOrEmpty(propertyResourceDescriptor.ToString()))
                    {
                        string activityResourceString = propertyResourceDescriptor.ToString().Trim();
                        if (string.IsNullOrEmpty(activityResourceString))
                        {
                            AddPropertyValidationError(metadata, propertyInfo);
                        }
                    }
                }
            }
        }
    }
}
