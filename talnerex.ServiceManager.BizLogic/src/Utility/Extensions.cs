/*
 * Generic extension helpers. They cover deconstruction of a KeyValuePair, as used by DataHelper's
 * dictionary loops, mapping of nullable values, and splitting one sequence into two or three
 * parallel lists in a single pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;

namespace talnerex.ServiceManager.BizLogic.Utility
{
    internal static class Extensions
    {
        /// <summary>
        /// Lets a dictionary loop write foreach (var (key, value) in dict).
        /// </summary>
        public static void Deconstruct<TK, TV>(this KeyValuePair<TK, TV> pair, out TK key, out TV value)
        {
            key = pair.Key;
            value = pair.Value;
        }

        /// <summary>
        /// Maps default values to null.
        /// If a value doesn't equal its default value, will simply return itself.
        /// Otherwise, will return null.
        /// </summary>
        public static T? DefaultToNull<T>(this T value, T defaultValue = default) where T : struct, IEquatable<T> =>
            !value.Equals(defaultValue) ? value : null;

        /// <summary>
        /// The function runs only when input has a value: 3 mapped by x =&gt; x * 2 gives 6, and
        /// null stays null without a call.
        /// </summary>
        public static TOut? MapNonNull<TIn, TOut>(this TIn? input, Func<TIn, TOut> mapFunc) where TIn : struct where TOut : struct =>
            !input.HasValue ? null : mapFunc(input.Value);

        /// <summary>
        /// Walks the source once in order, so both lists have equal length and matching indexes. An
        /// empty source gives two empty lists, and converter exceptions propagate.
        /// </summary>
        public static (IReadOnlyList<TOut1> out1, IReadOnlyList<TOut2> out2) Split<TIn, TOut1, TOut2>(
            this IEnumerable<TIn> source, Func<TIn, (TOut1, TOut2)> converter)
        {
            // The seed tuple is copied on each step, but it holds list references, so the adds
            // accumulate into the lists that are returned.
            var result = source.Aggregate(
                (new List<TOut1>(), new List<TOut2>()),
                (lists, input) =>
                {
                    var (item1, item2) = converter(input);
                    lists.Item1.Add(item1);
                    lists.Item2.Add(item2);
                    return lists;
                });
            return (result.Item1, result.Item2);
        }
        
        /// <summary>
        /// The same single-pass split as above, into three lists.
        /// </summary>
        public static (IReadOnlyList<TOut1> out1, IReadOnlyList<TOut2> out2, IReadOnlyList<TOut3> out3) Split<TIn, TOut1, TOut2, TOut3>(
            this IEnumerable<TIn> source, Func<TIn, (TOut1, TOut2, TOut3)> converter)
        {
            var result = source.Aggregate(
                (new List<TOut1>(), new List<TOut2>(), new List<TOut3>()),
                (lists, input) =>
                {
                    var (item1, item2, item3) = converter(input);
                    lists.Item1.Add(item1);
                    lists.Item2.Add(item2);
                    lists.Item3.Add(item3);
                    return lists;
                });
            return (result.Item1, result.Item2, result.Item3);
        }
    }
}
