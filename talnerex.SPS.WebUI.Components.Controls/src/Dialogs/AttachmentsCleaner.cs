/*
 * Deletes every file the storage service lists under a given key, and the key can be carried
 * through serialization; the custom serialization members write and read back only that key.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using talnerex.SPS.DatabaseFileStorage;

namespace talnerex.SPS.WebUI.Components.Controls.Dialogs
{
    [Serializable]
    public class AttachmentsCleaner : ISerializable
    {
        private string _key;

        public AttachmentsCleaner(string key)
        {
            _key = key;
        }

        public void ReleaseAttacments()
        {
            var fileStorageService = new StorageService();
            var list = fileStorageService.ListFiles(_key, null);
            // Files are deleted one at a time by FileGuid; an exception from one deletion ends the
            // loop, leaving the remaining files.
            foreach (var file in list)
            {
                fileStorageService.DeleteFile(file.FileGuid);
            }
        }

        #region Serializator Functions

        protected AttachmentsCleaner(SerializationInfo info, StreamingContext context)
        {
            _key = info.GetString("_key");
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_key", _key);
        }

        #endregion
    }
}
