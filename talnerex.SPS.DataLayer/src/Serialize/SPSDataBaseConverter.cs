using System;
using System.ComponentModel;
using System.Globalization;

namespace talnerex.SPS.DataLayer.Serialize
{
    /// <summary>
    /// Diese Klasse ist für die Serialisierung von dem SPSObject, SPSFragment und SPSFragmentList 
    /// implementiert und wird in den diesen Klassen benutzt.
    /// </summary>
    public class SPSDataBaseConverter : TypeConverter
    {
        /// <summary>
        /// Gets a value indicating whether can convert from.
        /// </summary>
        /// <returns>
        /// true if this converter can perform the conversion; otherwise, false.
        /// </returns>
        /// <param name="context">An ITypeDescriptorContext that provides a format context.
        ///                 </param><param name="sourceType">A Type that represents the type you want to convert from.
        ///                 </param>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if(sourceType == typeof (string))
                return true;
            else
                return base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        ///     Gets a value indicating whether this converter can convert an object in the given source
        ///     type to the native type of the converter using the context.
        /// </summary>
        /// <param name="context">An ITypeDescriptorContext that provides a format context.</param>
        /// <param name="destinationType">A Type that represents the type you want to convert to.</param>
        /// <returns>true if this converter can perform the conversion; otherwise, false.</returns>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if(destinationType == typeof (string))
                return true;
            else
                return base.CanConvertTo(context, destinationType);
        }

        /// <summary>
        ///     Converts the given object to the native type of the converter.
        /// </summary>
        /// <param name="context">An ITypeDescriptorContext that provides a format context.</param>
        /// <param name="culture">The CultureInfo to use as the current culture.</param>
        /// <param name="value">The Object to convert.</param>
        /// <returns>
        ///     An Object that represents the converted value.
        /// </returns>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // Only strings are handled here; any other source type falls through to the base
            // converter, which throws NotSupportedException.
            string serialized = value as string;
            if(serialized != null)
            {
                // The first character of the serialized text selects the concrete type, so every
                // string produced by ConvertTo must begin with the numeric SPSTypes value that
                // SerializeToString writes for it.
                switch(int.Parse(serialized.Substring(0, 1)))
                {
                    case (int) SPSTypes.SPSObject:
                        return new SPSObject(serialized);

                    case (int) SPSTypes.SPSFragment:
                        return new SPSFragment(serialized);

                    case (int) SPSTypes.SPSFragmentList:
                        return new SPSFragmentList(serialized);

                    default:
                        // An empty string fails in Substring, a non-digit first character fails in
                        // int.Parse, and a digit that is not one of the three known types ends
                        // here.
                        throw new SPSDataEngineException(typeof (SPSDataBaseConverter), "UnknowSPSType");
                }
            }
            else
                return base.ConvertFrom(context, culture, value);
        }

        /// <summary>
        ///     Converts the given value object to the specified type, using the arguments.
        /// </summary>
        /// <param name="context">An ITypeDescriptorContext that provides a format context.</param>
        /// <param name="culture">The CultureInfo to use as the current culture.</param>
        /// <param name="value">The Object to convert.</param>
        /// <param name="destinationType">The Type to convert the value parameter to.</param>
        /// <returns>
        /// An Object that represents the converted value.
        /// </returns>
        /// <exception cref="T:System.ArgumentException">The destinationType parameter is null. </exception>
        /// <exception cref="T:System.NotSupportedException">The conversion cannot be performed. </exception>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Checked before the type tests, so a null destination is rejected even when the value
            // itself could be serialized.
            if(destinationType == null)
                throw new ArgumentException(ResourceHelper.GetString(typeof(SPSDataBaseConverter), "EmptyDestinationType"), "destinationType");
            // The type tests run in a fixed order and the first match wins; each serializer is
            // told its own SPSTypes tag so that ConvertFrom can rebuild the same class.
            SPSObject spsObject = value as SPSObject;
            if (spsObject != null)
                return spsObject.SerializeToString(SPSTypes.SPSObject);
            SPSFragment fragment = value as SPSFragment;
            if (fragment != null)
                return fragment.SerializeToString(SPSTypes.SPSFragment);
            SPSFragmentList fragmentList = value as SPSFragmentList;
            if (fragmentList != null)
                return fragmentList.SerializeToString(SPSTypes.SPSFragmentList);
            // The value is not one of the three data objects, so the base converter handles it,
            // for example by calling ToString for a string destination.
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
