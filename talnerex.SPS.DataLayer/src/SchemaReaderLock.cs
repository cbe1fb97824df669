using System;
using System.Threading;

using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer
{
	/// <summary>
	/// This class will lock the schema while reading
	/// </summary>
	public class SchemaReaderLock : IDisposable
	{
		private readonly ReaderWriterLock _schemaLock;
		private readonly bool _hasReaderLock;

		/// <summary>
		/// Timeout.Infinite waits forever; a timeout in milliseconds that runs out becomes an
		/// SPSDataEngineException.
		/// </summary>
		internal SchemaReaderLock(ReaderWriterLock schemaLock, int timeout = Timeout.Infinite)
		{
			_schemaLock = schemaLock;

			// A writer lock automatically covers all calls executed while a reader lock, if held, would be allowed to performm
			if (!_schemaLock.IsWriterLockHeld)
			{
				// acquire schema reader lock
				try
				{
					_schemaLock.AcquireReaderLock(timeout);
					_hasReaderLock = true;
				}
				catch (ApplicationException applicationException)
				{
					throw new SPSDataEngineException(typeof(SchemaReaderLock),
													 applicationException,
													 "AcquireSchemaReadLockFailed");
				}
			}
		}

		public void Dispose()
		{
			if (_hasReaderLock)
			{
				_schemaLock.ReleaseReaderLock();
			}
		}
	}
}
