using System;
using System.Linq;

namespace talnerex.SPS.DataLayer.Query
{
    /// <summary>
    /// Type rules of the query language, indexed by (int)AttributeType. CompatibilityMatrix gives
    /// the common type of two operands, ImplicitCastMatrix the type a value of the first type takes
    /// when it is used as the second; Unknown means there is no conversion.
    /// </summary>
    internal static class CastMatrix
    {
        // Numeric types from narrow to wide; two numeric operands meet at the wider one.
        private static readonly AttributeType[] NumericOrder =
        {
            AttributeType.BoolType, AttributeType.BitType, AttributeType.ShortType, AttributeType.IntType,
            AttributeType.LongType, AttributeType.DecimalType, AttributeType.FloatType, AttributeType.DoubleType
        };

        private static readonly AttributeType[] NoValueTypes =
        {
            AttributeType.Unknown, AttributeType.Expression, AttributeType.Asterisk, AttributeType.VirtualRelationEnd
        };

        internal static readonly AttributeType[,] CompatibilityMatrix = Build(Common);

        internal static readonly AttributeType[,] ImplicitCastMatrix = Build(Implicit);

        private static AttributeType[,] Build(Func<AttributeType, AttributeType, AttributeType> rule)
        {
            var types = (AttributeType[])Enum.GetValues(typeof(AttributeType));
            int size = types.Max(t => (int)t) + 1;
            var matrix = new AttributeType[size, size];
            foreach (AttributeType first in types)
                foreach (AttributeType second in types)
                    matrix[(int)first, (int)second] = rule(first, second);
            return matrix;
        }

        private static AttributeType ElementType(AttributeType type)
        {
            switch (type)
            {
                case AttributeType.GuidTypeList: return AttributeType.GuidType;
                case AttributeType.IntTypeList: return AttributeType.IntType;
                case AttributeType.DateTypeList: return AttributeType.DateType;
                case AttributeType.StringTypeList: return AttributeType.StringType;
                case AttributeType.ExpressionGuidType: return AttributeType.GuidType;
                default: return type;
            }
        }

        private static bool IsString(AttributeType type) => type == AttributeType.StringType || type == AttributeType.TextType;

        /// <summary>
        /// Common type of two operands: equal types, numeric types (the wider one), string and
        /// text (text), a string literal with a guid or date (the guid or date), Null with any
        /// value (the value). Two Nulls have no common type.
        /// </summary>
        private static AttributeType Common(AttributeType first, AttributeType second)
        {
            if (NoValueTypes.Contains(first) || NoValueTypes.Contains(second)) return AttributeType.Unknown;
            if (first == AttributeType.Null && second == AttributeType.Null) return AttributeType.Unknown;
            if (first == AttributeType.Null) return ElementType(second);
            if (second == AttributeType.Null) return ElementType(first);
            first = ElementType(first);
            second = ElementType(second);
            if (first == second) return first;
            int firstIndex = Array.IndexOf(NumericOrder, first);
            int secondIndex = Array.IndexOf(NumericOrder, second);
            if (firstIndex >= 0 && secondIndex >= 0) return NumericOrder[Math.Max(firstIndex, secondIndex)];
            if (IsString(first) && IsString(second)) return AttributeType.TextType;
            if (IsString(first) && (second == AttributeType.GuidType || second == AttributeType.DateType)) return second;
            if (IsString(second) && (first == AttributeType.GuidType || first == AttributeType.DateType)) return first;
            return AttributeType.Unknown;
        }

        /// <summary>
        /// A value converts to a target when the two have a common type; the result is the target.
        /// </summary>
        private static AttributeType Implicit(AttributeType from, AttributeType to)
        {
            if (from == AttributeType.Null && !NoValueTypes.Contains(to)) return to;
            return Common(from, to) == AttributeType.Unknown ? AttributeType.Unknown : to;
        }
    }
}
