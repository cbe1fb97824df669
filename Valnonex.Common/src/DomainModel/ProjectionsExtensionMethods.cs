using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Valnonex.Common.DomainModel
{
    /// <summary>
    /// Shortcuts that map objects through the adapter from TypeAdapterFactory. Each call creates a
    /// new adapter.
    /// </summary>
    public static class ProjectionsExtensionMethods
    {
        /// <summary>
        /// Project entities to other types by using Typeadapter
        /// </summary>
        /// <typeparam name="TOut">type to be projected</typeparam>
        /// <param name="input">entity</param>
        public static IEnumerable<TOut> ProjectedAs<TOut>(this IEnumerable input) where TOut : class
        {
            // The sequence is mapped lazily; nothing is mapped until the result is enumerated.
            ITypeAdapter adapter = TypeAdapterFactory.CreateAdapter();
            // OfType skips null elements, so the result can be shorter than the input.
            return input.OfType<object>().Select(adapter.Adapt<TOut>);
        }

        /// <summary>
        /// Project entities to other types by using Typeadapter
        /// </summary>
        /// <param name="input">entity</param>
        /// <param name="type">type to be projected</param>
        public static IEnumerable ProjectedAs(this IEnumerable input, Type type)
        {
            ITypeAdapter adapter = TypeAdapterFactory.CreateAdapter();
            // This picks whichever public method reflection lists first and assumes it is the one
            // generic Adapt taking one type argument. That depends on reflection order, which is
            // not guaranteed.
            var methodinfo = adapter.GetType().GetMethods()[0];
            //build the generic method with sourceEntity and TOut
            var newMethodInfo = methodinfo.MakeGenericMethod(type);

            //invoke it!
            IEnumerable<object> items = input.OfType<object>().Select(s => newMethodInfo.Invoke(adapter, new object[] { s }));

            //this is to return an IEnumerable<TOut>
            MethodInfo mi = typeof(Enumerable).GetMethod("Cast").MakeGenericMethod(type);
            // Enumerable.Cast wraps the object sequence as IEnumerable of the target type, still
            // lazily.
            object resultado = mi.Invoke(null, new object[] { items });


            // Returned as a non-generic IEnumerable. Callers can cast it to IEnumerable<T> of the
            // requested type.
            return (IEnumerable)resultado;
        }

        /// <summary>
        /// Project the entity to other type by using Typeadapter
        /// </summary>
        /// <typeparam name="TOut">type to be projected</typeparam>
        /// <param name="input">entity</param>
        public static TOut ProjectedAs<TOut>(this object input) where TOut : class
        {
            // Maps using the run-time type of input, so input must not be null.
            ITypeAdapter adapter = TypeAdapterFactory.CreateAdapter();
            return adapter.Adapt<TOut>(input);
        }

        /// <summary>
        /// Project the entity to other type by using Typeadapter
        /// </summary>
        /// <typeparam name="TOut">type to be projected</typeparam>
        /// <param name="input">entity</param>
        /// <param name="returnValue">returned value</param>
        public static TOut ProjectedAs<TOut>(this object input, TOut returnValue) where TOut : class
        {
            // Maps into the existing returnValue, not a new object.
            ITypeAdapter adapter = TypeAdapterFactory.CreateAdapter();
            return adapter.Adapt<TOut>(input, returnValue);
        }
    }
}
