using System;
using System.Collections.Generic;
using System.Linq;

namespace talnerex.SPS.DatabaseFileStorage
{
    /// <summary>
    /// A stored attachment file: its id, name, comment, the folder it belongs to (e.g. "OBJ:&lt;object id&gt;,&lt;type id&gt;")
    /// and who uploaded it when.
    /// </summary>
    [Serializable]
    public class DatabaseFile
    {
        public Guid FileGuid { get; set; }

        public string Name { get; set; }

        public string Comment { get; set; }

        public string Folder { get; set; }

        public string UploadedBy { get; set; }

        public DateTime UploadedOn { get; set; }

        /// <summary>Size of the file data in bytes.</summary>
        public long ActualSize { get; set; }
    }

    [Serializable]
    public class DatabaseFileNotFoundException : Exception
    {
        public DatabaseFileNotFoundException(Guid fileId)
            : base(string.Format("File {0} not found in the storage.", fileId))
        {
            FileGuid = fileId;
        }

        public Guid FileGuid { get; private set; }
    }

    /// <summary>Files of a folder, sortable the way the attachment lists sort their columns.</summary>
    public class DatabaseFileCollection : List<DatabaseFile>
    {
        public DatabaseFileCollection(IEnumerable<DatabaseFile> files)
            : base(files ?? Enumerable.Empty<DatabaseFile>())
        {
        }

        public void OrderByFileName(bool ascending)
        {
            Order(f => f.Name, ascending);
        }

        public void OrderByComment(bool ascending)
        {
            Order(f => f.Comment, ascending);
        }

        public void OrderByUploadedBy(bool ascending)
        {
            Order(f => f.UploadedBy, ascending);
        }

        public void OrderByUploadedOn(bool ascending)
        {
            Order(f => f.UploadedOn, ascending);
        }

        public void OrderByFileSize(bool ascending)
        {
            Order(f => f.ActualSize, ascending);
        }

        private void Order<TKey>(Func<DatabaseFile, TKey> key, bool ascending)
        {
            List<DatabaseFile> sorted = (ascending ? this.OrderBy(key) : this.OrderByDescending(key)).ToList();
            Clear();
            AddRange(sorted);
        }
    }

    /// <summary>A folder whose files CopyAttachments copies.</summary>
    public class CopyAttachmentSource
    {
        public CopyAttachmentSource(string folder)
        {
            Folder = folder;
        }

        public string Folder { get; private set; }
    }
}
