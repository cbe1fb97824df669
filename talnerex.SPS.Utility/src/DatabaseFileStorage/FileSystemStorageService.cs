/*
 * Keeps attachment files on local disk. Each file has a data file <id>.dat and an XML information
 * file <id>.xml, both in one root directory. StoreFile writes the data first and then the
 * information. The read, list, update and copy paths all start from the information files. A
 * single lock object serializes reading and writing of information files and deletions within one
 * instance. CopyFiles reuses GetFileInfo, ReadFileData and StoreFile to make a fresh copy under a
 * new id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using talnerex.SPS.Config;
using Valnonex.StorageService.Contracts;

namespace talnerex.SPS.DatabaseFileStorage
{
    /// <summary>
    /// The file store on this machine's disk: each file is kept as &lt;id&gt;.dat beside its information
    /// &lt;id&gt;.xml in one directory (setting "talnerex.SPS.DatabaseFileStorage-storagePath", else App_Data/Storage
    /// below the application). Registered as IStorageService by talnerex.SPS.Utility.Properties.DependencyRegistrator.
    /// </summary>
    public class FileSystemStorageService : IStorageService
    {
        /// <summary>
        /// Built once and shared because building an XmlSerializer is costly; its Serialize and
        /// Deserialize may be called from several threads.
        /// </summary>
        private static readonly XmlSerializer InfoSerializer = new XmlSerializer(typeof(DatabaseFile));
        private readonly object _sync = new object();

        public FileSystemStorageService()
            : this(Provider.Settings.GetString("talnerex.SPS.DatabaseFileStorage-storagePath", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "Storage")))
        {
        }

        public FileSystemStorageService(string rootPath)
        {
            RootPath = rootPath;
            // Creating an existing directory does nothing, so the constructor also works on a
            // store that is already in use.
            Directory.CreateDirectory(rootPath);
        }

        public string RootPath { get; private set; }

        public DatabaseFile[] ListFiles(string folder)
        {
            // Deserializes every information file in the root and filters by folder
            // case-insensitively, so the cost grows with the whole store, not with the folder. A
            // file that vanished in between reads as null and is dropped.
            return Directory.GetFiles(RootPath, "*.xml")
                .Select(path => ReadInfo(path))
                .Where(info => info != null && string.Equals(info.Folder, folder, StringComparison.OrdinalIgnoreCase))
                .OrderBy(info => info.UploadedOn)
                .ToArray();
        }

        public DatabaseFile GetFileInfo(Guid fileId)
        {
            return ReadInfo(InfoPath(fileId));
        }

        public DatabaseFile StoreFile(DatabaseFile fileInfo, Stream data)
        {
            if (fileInfo == null)
                throw new ArgumentNullException(nameof(fileInfo));
            // A new id is always assigned, so a caller's FileGuid is replaced. CopyFiles relies on
            // this to create a copy instead of overwriting the source.
            fileInfo.FileGuid = Guid.NewGuid();
            // A time already set is kept, so copies made by CopyFiles keep the source's upload
            // time.
            if (fileInfo.UploadedOn == DateTime.MinValue)
                fileInfo.UploadedOn = DateTime.UtcNow;
            using (FileStream target = File.Create(DataPath(fileInfo.FileGuid)))
            {
                data.CopyTo(target);
                // The size is taken after the copy, when the stream length equals the bytes
                // written.
                fileInfo.ActualSize = target.Length;
            }
            // The information is written only after the data is complete.
            WriteInfo(fileInfo);
            return fileInfo;
        }

        public void UpdateFileInfo(DatabaseFile fileInfo)
        {
            DatabaseFile stored = GetFileInfo(fileInfo.FileGuid);
            if (stored == null)
                throw new DatabaseFileNotFoundException(fileInfo.FileGuid);
            // The stored size wins, so a caller cannot change ActualSize through an update.
            fileInfo.ActualSize = stored.ActualSize;
            WriteInfo(fileInfo);
        }

        public Stream ReadFileData(Guid fileId)
        {
            if (!File.Exists(DataPath(fileId)))
                throw new DatabaseFileNotFoundException(fileId);
            return File.OpenRead(DataPath(fileId));
        }

        public void DeleteFile(Guid fileId)
        {
            lock (_sync)
            {
                // File.Delete does not throw for a missing file, so deleting an id that is already
                // gone completes quietly.
                File.Delete(InfoPath(fileId));
                File.Delete(DataPath(fileId));
            }
        }

        public Tuple<Guid, Guid>[] CopyFiles(IEnumerable<Guid> fileIds, string targetFolder)
        {
            var result = new List<Tuple<Guid, Guid>>();
            // Copies run in input order. A missing id throws after the earlier copies are already
            // stored.
            foreach (Guid fileId in fileIds)
            {
                DatabaseFile info = GetFileInfo(fileId);
                if (info == null)
                    throw new DatabaseFileNotFoundException(fileId);
                info.Folder = targetFolder;
                using (Stream data = ReadFileData(fileId))
                    result.Add(Tuple.Create(fileId, StoreFile(info, data).FileGuid));
            }
            return result.ToArray();
        }

        private string InfoPath(Guid fileId)
        {
            // The "D" format gives the hyphenated form, matching the names StoreFile creates.
            return Path.Combine(RootPath, fileId.ToString("D") + ".xml");
        }

        private string DataPath(Guid fileId)
        {
            return Path.Combine(RootPath, fileId.ToString("D") + ".dat");
        }

        private DatabaseFile ReadInfo(string path)
        {
            lock (_sync)
            {
                if (!File.Exists(path))
                    return null;
                using (FileStream stream = File.OpenRead(path))
                    return (DatabaseFile)InfoSerializer.Deserialize(stream);
            }
        }

        private void WriteInfo(DatabaseFile fileInfo)
        {
            lock (_sync)
            {
                using (FileStream stream = File.Create(InfoPath(fileInfo.FileGuid)))
                    InfoSerializer.Serialize(stream, fileInfo);
            }
        }
    }
}
