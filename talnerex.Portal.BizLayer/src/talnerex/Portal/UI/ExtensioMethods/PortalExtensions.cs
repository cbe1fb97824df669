using System.Linq;

namespace talnerex.Portal.UI.ExtensioMethods
{
    /// <summary>  
    /// Extensions methods.  
    /// </summary>  
    public static class PortalExtensions
    {
      
        /// <summary>  
        /// Gets the property value.  
        /// </summary>  
        /// <param name="obj">The obj.</param>  
        /// <param name="propertyName">Name of the property.</param>  
        /// <returns></returns>  
        public static object GetPropertyValue(this object obj, string propertyName)
        {
            // The Select runs lazily, so each segment is looked up on the type of the value
            // reached so far, walking a nested path.
            foreach (var property in propertyName.Split('.').Select(s => obj.GetType().GetProperty(s)))
            {
                obj = property.GetValue(obj, null);
                if (obj == null)
                    break;
            }
            return obj;
        }
    }
}
