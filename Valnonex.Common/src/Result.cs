using System;

namespace Valnonex.Common
{
    /// <summary>
    /// Represents invocation result: either the Value or Error captured while invoking method.
    /// </summary>
    public sealed class Result<T>
    {
        private readonly T _value;
        private readonly Exception _exception;

        internal Result(T value, Exception exception)
        {
            _value = value;
            _exception = exception;
        }

        /// <summary>
        /// Gets result value. Result may inherently hold either result or an Error captured.
        /// In case there is an Error Value getter will throw that exception.
        /// </summary>
        public T Value
        {
            get
            {
                // The stored exception is thrown on every read of Value.
                if (_exception != null)
                    throw _exception;

                return _value;
            }
        }

        /// <summary>
        /// Allow to convert result from one type to another.
        /// If this result is an Error call to this method will replicate Error to a new type.
        /// Otherwise result Value will be transformed to target type using provided <paramref name="converter"/>.
        /// </summary>
        /// <typeparam name="TTarget">Target type to convert to</typeparam>
        /// <param name="converter">Conversion mapper</param>
        /// <returns>New result with type after the conversion</returns>
        public Result<TTarget> ConvertTo<TTarget>(Converter<T, TTarget> converter)
        {
            Guard.NullArgument(converter, nameof(converter));

            // An error passes through as the same exception instance; the converter is not called.
            if (_exception != null)
                return new Result<TTarget>(default(TTarget), _exception);

            // Converter exceptions are captured in the new result instead of propagating.
            try
            {
                return new Result<TTarget>(converter(_value), null);
            }
            catch (Exception ex)
            {
                return new Result<TTarget>(default(TTarget), ex);
            }
        }

        /// <summary>
        /// Lets a method return a plain value; a null value becomes a success holding null.
        /// </summary>
        public static implicit operator Result<T>(T value)
        {
            return new Result<T>(value, null);
        }

        public static explicit operator T(Result<T> result)
        {
            return result.Value;
        }
    }

    /// <summary>
    /// Helper methods to create result for returning from methods
    /// </summary>
    public static class Result
    {
        /// <summary>
        /// Wrap value as a result
        /// </summary>
        /// <typeparam name="T">Result value type</typeparam>
        /// <param name="value">Actual value to return</param>
        /// <returns>Wrapped value as a result to return from a method</returns>
        public static Result<T> Ok<T>(T value)
        {
            return new Result<T>(value, null);
        }

        /// <summary>
        /// Wrap value as a result
        /// </summary>
        /// <typeparam name="T">Result value type</typeparam>
        /// <param name="exception">Error value to wrap</param>
        /// <returns>Error wrapped as a value</returns>
        public static Result<T> Error<T>(Exception exception)
        {
            // A null exception would make an error indistinguishable from success, so it is
            // rejected here.
            Guard.NullArgument(exception, nameof(exception));

            return new Result<T>(default(T), exception);
        }
    }
}
