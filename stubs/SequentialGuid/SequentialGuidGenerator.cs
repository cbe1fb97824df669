// Stand-in for the outside SequentialGuid library (not served by the package registry); own code written from its callers.
using System;
using System.Security.Cryptography;
using System.Threading;

namespace SequentialGuid
{
    /// <summary>
    /// Base of the sequential guid generators: one shared instance per generator type.
    /// </summary>
    public abstract class SequentialGuidGeneratorBase<T> where T : SequentialGuidGeneratorBase<T>, new()
    {
        private static readonly Lazy<T> _instance = new Lazy<T>(() => new T());
        private static readonly RandomNumberGenerator _random = RandomNumberGenerator.Create();
        private long _lastTicks;

        public static T Instance => _instance.Value;

        /// <summary>
        /// Builds a guid whose first 8 bytes (as ToString shows them) hold a strictly increasing
        /// timestamp, the rest random.
        /// </summary>
        public Guid NewGuid()
        {
            long ticks;
            long last;
            do
            {
                last = Interlocked.Read(ref _lastTicks);
                ticks = Math.Max(DateTime.UtcNow.Ticks, last + 1);
            }
            while (Interlocked.CompareExchange(ref _lastTicks, ticks, last) != last);
            return NewGuid(ticks);
        }

        protected virtual Guid NewGuid(long ticks)
        {
            byte[] random = new byte[8];
            lock (_random)
            {
                _random.GetBytes(random);
            }
            byte[] t = BitConverter.GetBytes(ticks);
            if (BitConverter.IsLittleEndian) Array.Reverse(t);
            // Guid(int, short, short, byte[]) keeps the string order: a..d big-endian ticks.
            int a = (t[0] << 24) | (t[1] << 16) | (t[2] << 8) | t[3];
            short b = (short)((t[4] << 8) | t[5]);
            short c = (short)((t[6] << 8) | t[7]);
            return new Guid(a, b, c, random);
        }
    }

    /// <summary>
    /// Generates guids that sort by creation time in their string/.NET order.
    /// </summary>
    public sealed class SequentialGuidGenerator : SequentialGuidGeneratorBase<SequentialGuidGenerator>
    {
    }
}
