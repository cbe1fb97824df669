using System;
using System.Collections.Generic;

namespace Valnonex.StorageService.Contracts
{
    /// <summary>
    /// The platform's file store (attachments), handed in by the hosting container.
    /// </summary>
    public interface IStorageService
    {
        void DeleteFile(Guid fileId);

        /// <summary>
        /// Copies the files into the folder; returns (source id, copy id) per file, in input order.
        /// </summary>
        Tuple<Guid, Guid>[] CopyFiles(IEnumerable<Guid> fileIds, string targetFolder);
    }
}
