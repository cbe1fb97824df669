/*
 * Static helpers for attachment folders used by the support user controls. ClearAttachments hands
 * a folder to AttachmentsCleaner for release. CopyAttachments copies a folder's files into the
 * storage folder of an object identified by type and id. It returns only the ids of files that
 * were not there before the copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using talnerex.SPS.DatabaseFileStorage;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;

namespace talnerex.Portal.UI.Pages.Support.UserControls
{
    static class AttachmentHelper
    {
        public static void ClearAttachments(string attachmentFolder)
        {
            // A null or empty folder name does nothing.
            if (String.IsNullOrEmpty(attachmentFolder))
                return;

            AttachmentsCleaner cleaner = new AttachmentsCleaner(attachmentFolder);
            cleaner.ReleaseAttacments();
        }

        public static IEnumerable<Guid> CopyAttachments(string attachmentFolder, Guid typeId, Guid objecId)
        {
            // Returns null, not an empty sequence, for a missing folder or an empty object id, so
            // callers must check for null.
            if(String.IsNullOrEmpty(attachmentFolder) || objecId == Guid.Empty)
                return null;

            var service = new StorageService();
            var folderName = StorageService.GetFolderName(typeId, objecId);

            // Snapshot of the file ids present before the copy; the result is the difference, e.g.
            // A,B before and A,B,C,D after gives C,D.
            var sourceAttachments = new List<Guid>();

            foreach (var attachment in service.ListFiles(folderName, null))
            {
                sourceAttachments.Add(attachment.FileGuid);
            }

            var source = new CopyAttachmentSource(attachmentFolder);
            // The attachment folder is passed as the only copy source.
            service.CopyAttachments(folderName, new[] { source });

            var destAttachments = new List<Guid>();
            foreach (var attachment in service.ListFiles(folderName, null))
            {
                if (!sourceAttachments.Contains(attachment.FileGuid))
                {
                    destAttachments.Add(attachment.FileGuid);
                }
            }

            return destAttachments;
        }
    }
}
