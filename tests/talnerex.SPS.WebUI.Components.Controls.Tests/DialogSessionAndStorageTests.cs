/*
 * Tests several pieces that dialogs use: the ObjectWriter session lifecycle, StorageService on a
 * file-system store inside a temporary folder, ObjectLink rendering, the Read bit of AccessRights,
 * and how TaskExecutionManager reads the client's task JSON. ObjectWriter.Instance is shared, so
 * its test removes its OnDeleted handler in finally; the storage test deletes its temporary folder
 * the same way.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Web.UI;
using talnerex.SPS.BizLayer.Services.ObjectWriter;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Security;
using talnerex.SPS.DatabaseFileStorage;
using Valnonex.Web.UI.Controls.Tasks;
using Xunit;

namespace talnerex.SPS.WebUI.Components.Controls.Tests
{
    public class DialogSessionAndStorageTests
    {
        /// <summary>
        /// Creates an SPSObject without running any constructor; the session test only needs a
        /// reference to pass around.
        /// </summary>
        private static SPSObject AnObject() => (SPSObject)FormatterServices.GetUninitializedObject(typeof(SPSObject));

        [Fact]
        public void ObjectWriter_SessionIsHeldByOneRequestUntilReleasedAndEndsOnClose()
        {
            SPSObject obj = AnObject();
            Guid id = ObjectWriter.Instance.OpenSession(obj);
            Guid deleted = Guid.Empty;
            SessionObjectDeletedEventHandler onDeleted = (s, sessionId) => deleted = sessionId;
            ObjectWriter.Instance.OnDeleted += onDeleted;
            try
            {
                // The first GetSessionObject takes hold of the session and returns the object; a
                // second call before ReleaseSession returns null because the session is still
                // held.
                Assert.Same(obj, ObjectWriter.Instance.GetSessionObject(id, 0));
                Assert.Null(ObjectWriter.Instance.GetSessionObject(id, 0));
                ObjectWriter.Instance.ReleaseSession(id);
                // After ReleaseSession the object can be taken again.
                Assert.Same(obj, ObjectWriter.Instance.GetSessionObject(id, 0));

                // CloseSession raises OnDeleted with the session ID and ends the session, after
                // which GetSessionObject returns null.
                ObjectWriter.Instance.CloseSession(id);
                Assert.Equal(id, deleted);
                Assert.False(ObjectWriter.Instance.IsObjectSessionValid(id));
                Assert.Null(ObjectWriter.Instance.GetSessionObject(id, 0));
            }
            finally
            {
                ObjectWriter.Instance.OnDeleted -= onDeleted;
            }
        }

        [Fact]
        public void StorageService_StoresListsReadsCopiesAndDeletesFilesOfAFolder()
        {
            // A unique folder under the temp path keeps runs apart; the finally block deletes it
            // and everything in it.
            string root = Path.Combine(Path.GetTempPath(), "h023b-" + Guid.NewGuid().ToString("N"));
            string upload = Path.Combine(root, "upload.txt");
            // Stored files go under root/store while the upload source sits in root, so deleting
            // root clears both.
            var storage = new StorageService(new FileSystemStorageService(Path.Combine(root, "store")));
            try
            {
                File.WriteAllText(upload, "hello");
                // GetFolderName builds the folder key from two fresh IDs; the third file goes to
                // another folder, so the listing must stay within one folder.
                string folder = StorageService.GetFolderName(Guid.NewGuid(), Guid.NewGuid());
                DatabaseFile stored = storage.StoreFile("report.txt", "first", folder, "anna", upload);
                storage.StoreFile("photo.png", null, folder, "anna", upload);
                storage.StoreFile("other.txt", null, "OBJ:elsewhere", "anna", upload);

                // Files are listed in the order they were stored, and the pattern *.TXT matches
                // report.txt, so the match ignores case.
                Assert.Equal(new[] { "report.txt", "photo.png" }, storage.ListFiles(folder).Select(f => f.Name));
                Assert.Equal(new[] { "report.txt" }, storage.ListFiles(folder, "*.TXT").Select(f => f.Name));
                // ActualSize is the byte length of hello, which is 5.
                Assert.Equal(5, storage.GetFileInfo(stored.FileGuid).ActualSize);
                using (var reader = new StreamReader(storage.ReadFileData(stored.FileGuid), Encoding.UTF8))
                    Assert.Equal("hello", reader.ReadToEnd());

                stored.Comment = "changed";
                storage.UpdateFileInfo(stored);
                Assert.Equal("changed", storage.GetFileInfo(stored.FileGuid).Comment);

                // Copying the folder's attachments into OBJ:target gives the target both files.
                storage.CopyAttachments("OBJ:target", new CopyAttachmentSource(folder));
                Assert.Equal(2, storage.ListFiles("OBJ:target").Count);

                storage.DeleteFile(stored.FileGuid);
                // After DeleteFile, FindFileInfo returns null while GetFileInfo throws
                // DatabaseFileNotFoundException; calling DeleteFileSecured on the same ID
                // afterwards completes without throwing.
                Assert.Null(storage.FindFileInfo(stored.FileGuid));
                Assert.Throws<DatabaseFileNotFoundException>(() => storage.GetFileInfo(stored.FileGuid));
                storage.DeleteFileSecured(stored.FileGuid);
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void ObjectLink_OpensItsObjectsAndRendersPlainTextWithoutThem()
        {
            Guid first = Guid.NewGuid(), second = Guid.NewGuid(), type = Guid.NewGuid();
            var link = new ObjectLink { Text = "Orders" };
            // Without selected objects the link renders as a bare anchor with no href.
            Assert.Equal("<a>Orders</a>", Render(link));

            link.SelectedObjects.Add(new[] { first, second }, type);

            Assert.True(link.SelectedObjects.Contains(second, type));
            // With objects the href calls OpenObjectDialog with the object IDs joined by commas,
            // the type ID once per object and an empty third argument, all quoted with the encoded
            // &#39;.
            Assert.Equal(string.Format("<a href=\"javascript:OpenObjectDialog(&#39;{0},{1}&#39;,&#39;{2},{2}&#39;,&#39;&#39;)\">Orders</a>", first, second, type), Render(link));
        }

        /// <summary>
        /// Renders a control to a string through an HtmlTextWriter.
        /// </summary>
        private static string Render(Control control)
        {
            var writer = new StringWriter();
            control.RenderControl(new HtmlTextWriter(writer));
            return writer.ToString();
        }

        [Theory]
        [InlineData(AccessRights.Write, true)]
        [InlineData(AccessRights.Read, true)]
        [InlineData(AccessRights.NoAccess, false)]
        [InlineData(AccessRights.Undefined, false)]
        [InlineData(AccessRights.None, false)]
        public void AccessRights_DialogsReadTheReadBit(AccessRights rights, bool readable)
        {
            Assert.Equal(readable, (rights & AccessRights.Read) != 0);
        }

        [Fact]
        public void TaskExecutionManager_ReadsTheClientsActionInfo()
        {
            Guid action = Guid.NewGuid();

            // The JSON holds the action ID inside an Info object and the control ID at the top
            // level.
            ClientTaskInfo info = TaskExecutionManager.LoadTaskInfo("{\"Info\":{\"ActionId\":\"" + action + "\"},\"ControlId\":\"grid1\"}");

            Assert.Equal(action, info.Info.ActionId);
            Assert.Equal("grid1", info.ControlId);
        }
    }
}
