using System;
using System.Linq;
using System.Reflection;

namespace Valnonex.Common.Extensions
{
    /// <summary>
    /// Display helpers for enum values.
    /// </summary>
    public static class EnumExtensions
    {
        /// <summary>
        /// Gets the display name of the enum item.
        /// </summary>
        /// <typeparam name="TEnum">The type of the enum.</typeparam>
        /// <param name="source">The source.</param>
        /// <returns>The display name.</returns>
        /// <exception cref="InvalidOperationException">T must be an enumeration type.</exception>
        public static string GetDisplayName<TEnum>(this TEnum source) where TEnum : struct
        {
            // The struct constraint cannot limit TEnum to enums, so this is checked at run time.
            var type = typeof(TEnum);

            if (!type.IsEnum) throw new InvalidOperationException();

            // A value with no named member, such as a combined flags value or an undefined number,
            // finds no member here.
            var item = type
                .GetMember(source.ToString(), BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault();

            // In that case null is returned, not the numeric text.
            if (item == null)
                return null;

            var description =
                Attribute.GetCustomAttribute(item, typeof(System.ComponentModel.DescriptionAttribute)) as System.ComponentModel.DescriptionAttribute;

            var descriptionValue = description == null ? null : description.Description;

            // The member name is used when there is no DescriptionAttribute or its text is empty.
            return string.IsNullOrEmpty(descriptionValue) ? source.ToString() : descriptionValue;
        }
    }
}
