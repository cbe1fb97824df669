using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Valnonex.Hosting.Contracts;
using Valnonex.Hosting.Contracts.DependencyResolver;
using Valnonex.StorageService.Contracts;

namespace talnerex.SPS.DatabaseFileStorage
{
    /// <summary>
    /// Attachment files of SPS objects. Files of an object sit in the folder "OBJ:&lt;object id&gt;,&lt;type id&gt;";
    /// the files themselves are kept by the platform's <see cref="IStorageService"/>.
    /// </summary>
    public partial class StorageService
    {
        private readonly Lazy<IStorageService> _store;

        public StorageService()
        {
            _store = new Lazy<IStorageService>(() => ServiceLocator.Current.GetInstance<IDependencyResolver>().Get<IStorageService>());
        }

        public StorageService(IStorageService store)
        {
            if (store == null)
                throw new ArgumentNullException(nameof(store));
            _store = new Lazy<IStorageService>(() => store);
        }

        public static string GetFolderName(Guid typeId, Guid objectId)
        {
            return string.Format("OBJ:{0},{1}", objectId, typeId);
        }

        public Tuple<Guid, Guid>[] CopyFiles(IEnumerable<Guid> fileIds, string targetFolder)
        {
            return _store.Value.CopyFiles(fileIds, targetFolder);
        }

        /// <summary>Copies every file of the sources' folders into the target folder.</summary>
        public void CopyAttachments(string targetFolder, params CopyAttachmentSource[] sources)
        {
            foreach (CopyAttachmentSource source in sources)
                CopyFiles(ListFiles(source.Folder).Select(f => f.FileGuid).ToList(), targetFolder);
        }

        public List<DatabaseFile> ListFiles(string folder)
        {
            return ListFiles(folder, null);
        }

        /// <summary>The files of the folder whose name matches the wildcard pattern (null: all), oldest first.</summary>
        public List<DatabaseFile> ListFiles(string folder, string namePattern)
        {
            IEnumerable<DatabaseFile> files = _store.Value.ListFiles(folder);
            if (!string.IsNullOrEmpty(namePattern))
            {
                var regex = new System.Text.RegularExpressions.Regex("^" + System.Text.RegularExpressions.Regex.Escape(namePattern).Replace("\\*", ".*").Replace("\\?", ".") + "$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                files = files.Where(f => f.Name != null && regex.IsMatch(f.Name));
            }
            return files.ToList();
        }

        /// <summary>The file's information; throws DatabaseFileNotFoundException when there is none.</summary>
        public DatabaseFile GetFileInfo(Guid fileId)
        {
            DatabaseFile file = FindFileInfo(fileId);
            if (file == null)
                throw new DatabaseFileNotFoundException(fileId);
            return file;
        }

        /// <summary>The file's information, or null.</summary>
        public DatabaseFile FindFileInfo(Guid fileId)
        {
            return _store.Value.GetFileInfo(fileId);
        }

        public void UpdateFileInfo(DatabaseFile fileInfo)
        {
            _store.Value.UpdateFileInfo(fileInfo);
        }

        public Stream ReadFileData(Guid fileId)
        {
            return _store.Value.ReadFileData(fileId);
        }

        /// <summary>Stores the file at the path under the name, comment and folder given, uploaded by the user now.</summary>
        public DatabaseFile StoreFile(string name, string comment, string folder, string uploadedBy, string path)
        {
            return StoreFile(new DatabaseFile { Name = name, Comment = comment, Folder = folder, UploadedBy = uploadedBy }, path);
        }

        public DatabaseFile StoreFile(DatabaseFile fileInfo, string path)
        {
            using (FileStream data = File.OpenRead(path))
                return _store.Value.StoreFile(fileInfo, data);
        }

        public void DeleteFile(Guid fileId)
        {
            _store.Value.DeleteFile(fileId);
        }

        /// <summary>Deletes the file if the store still has it; a file already gone is no error.</summary>
        public void DeleteFileSecured(Guid fileId)
        {
            if (FindFileInfo(fileId) != null)
                DeleteFile(fileId);
        }
    }
}
