/*
 * Disposable scope for the writer side of a ReaderWriterLock. If the thread holds a reader lock,
 * it upgrades and later downgrades back using the saved cookie; otherwise it acquires and releases
 * a writer lock, waiting without a timeout.
 */
using System;
using System.Threading;

using talnerex.SPS.DataLayer.Schema;

namespace talnerex.SPS.DataLayer
{
	public class SchemaWriterLock : IDisposable
	{
		private readonly ReaderWriterLock _schemaLock;
		private LockCookie _lockCookie;
		private readonly bool _downgradeToReader;

		internal SchemaWriterLock(ReaderWriterLock schemaLock)
		{
			_schemaLock = schemaLock;

			if (_schemaLock.IsReaderLockHeld)
			{
				_lockCookie = _schemaLock.UpgradeToWriterLock(Timeout.Infinite);
				_downgradeToReader = true;
			}
			else
			{
				_schemaLock.AcquireWriterLock(Timeout.Infinite);
			}
		}

		public void Dispose()
		{
			if (_downgradeToReader)
				_schemaLock.DowngradeFromWriterLock(ref _lockCookie);
			else
				_schemaLock.ReleaseWriterLock();
		}
	}
}
