/*
 * Holds text either as a resource lookup (a type name plus a resource id) or as a literal format
 * string, together with format arguments, and renders it in ToString. The constructors fill one or
 * both routes. ToString prefers the resource lookup when both type and id are set, otherwise falls
 * back to Format. It then applies string.Format with the collected parameters.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Valnonex.Resources;

namespace talnerex.LicenseManager.BizLogic.Components
{
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class ResourceString
    {
        #region Var

        private List<object> _params;

        #endregion

        #region Properties

        public string ResourceType { get; set; }

        public string ResourceId { get; set; }

        public string Format { get; set; }

        public List<object> FormatParameters
        {
            get
            {
                // Created lazily on first access, so callers never see a null list.
                return _params ?? (_params = new List<object>());
            }
        }

        #endregion            

        #region Constructor

        public ResourceString()
        {
        }

        public ResourceString(Type type, string resId)
        {
            ResourceId = resId;            
            // The assembly-qualified name lets Type.GetType resolve the type later in ToString; a
            // null type throws here.
            ResourceType = type.AssemblyQualifiedName;
        }

        public ResourceString(string value)
        {
            Format = value;
        }

        public ResourceString(string format, params object[] parameters)
        {
            Format = format;
            if (parameters.Length > 0)
            {
                FormatParameters.AddRange(parameters);
            }
        }

        public ResourceString(Type type, string resId, string format, params object[] parameters)
        {
            ResourceId = resId;
            ResourceType = type.AssemblyQualifiedName;
            Format = format;
            if (parameters.Length > 0)
            {
                FormatParameters.AddRange(parameters);
            }
        }

        #endregion

        #region Method

        public override string ToString()
        {
            var sResult = string.Empty;
            if (!string.IsNullOrEmpty(ResourceType) && !string.IsNullOrEmpty(ResourceId))
            {
                var type = Type.GetType(ResourceType);
                sResult = GRM.GetString(type, ResourceId);
            }
            else if (!string.IsNullOrEmpty(Format))
            {
                sResult = Format;
            }

            // An empty result returns empty without formatting; otherwise placeholders are filled,
            // e.g. "{0} of {1}" with parameters 3, 5 yields "3 of 5".
            return string.IsNullOrEmpty(sResult) ? string.Empty : string.Format(sResult, FormatParameters.ToArray());
        }

        #endregion
    }
}
