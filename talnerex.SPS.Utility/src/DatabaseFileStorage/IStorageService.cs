using System;
using System.Collections.Generic;
using System.IO;
using talnerex.SPS.DatabaseFileStorage;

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

        /// <summary>The files of the folder.</summary>
        DatabaseFile[] ListFiles(string folder);

        /// <summary>The file's information, or null when the store has no such file.</summary>
        DatabaseFile GetFileInfo(Guid fileId);

        /// <summary>Stores the data as a new file with the given information; returns it with its new id and size.</summary>
        DatabaseFile StoreFile(DatabaseFile fileInfo, Stream data);

        void UpdateFileInfo(DatabaseFile fileInfo);

        Stream ReadFileData(Guid fileId);
    }
}
