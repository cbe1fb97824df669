/*
 * Lets a user delete the selected objects together with everything that depends on them. On first
 * load the selection is read from the passed context into ViewState. On every render a
 * DataObjectRelationBuilder, set up by the subclass, expands the selection into a flat removal
 * list and a per-type list of affected objects to show. A later call to Delete removes those items
 * in one transaction. Small batches run on the request thread; larger ones run on a background
 * delegate whose progress, keyed by a process id, sits in a static dictionary under a shared lock,
 * which the AJAX methods poll or cancel.
 */
namespace talnerex.SPS.WebUI.Components.Forms
{
    using System;
    using System.Collections.Generic;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using Ajax;
    using Controls;
    using DataLayer;
    using DataLayer.Security;
    using DataLayer.Transaction;
    using DatabaseFileStorage;
    using Instrumentation;
    using Logic;
    using Resources;
    using Security;
    using BizLayer.Client.Tasks.Contexts;
    using BizLayer.Services.Events;
    using BizLayer.Objects;
    using Utility;
    using talnerex.SPS.Utility;
    using WebUI.Components.Controls.Attachments;

    /// <summary>
    /// Represents the base class for the forms which are used for deleting.
    /// </summary>
    public abstract class BaseDeleteActionForm : BaseActionForm
    {
        #region fields

        /// <summary>
        /// Marked serializable because arrays of it are kept in ViewState through DeletedObjects.
        /// </summary>
        [Serializable]
        protected class ObjectInfo
        {
            private Guid _typeId;
            private Guid _objectId;

            public ObjectInfo(Guid typeId, Guid objectId)
            {
                _typeId = typeId;
                _objectId = objectId;
            }

            public Guid TypeId
            {
                get { return _typeId; }
                set { _typeId = value; }
            }

            public Guid ObjectId
            {
                get { return _objectId; }
                set { _objectId = value; }
            }
        }

        /// <summary>
        /// Set only when a delete runs in the background; RemoveDataItems and RegisterWindowClose
        /// read it to choose between progress tracking and closing the window directly.
        /// </summary>
        private Guid? _processId;

        private static readonly ResHelper _resource = GRM.GetHelper(typeof(BaseDeleteActionForm));

        /// <summary>
        /// Guards every read and write of DeletingProcesses, which the request threads, the AJAX
        /// calls and the background deletes all share.
        /// </summary>
        private static object _lock = new object();

        /// <summary>
        /// Static, so it is shared by every request in the application; an entry exists from the
        /// start of a background delete until it finishes or is cancelled, and stays with its Error
        /// set if the delete fails.
        /// </summary>
        private static readonly Dictionary<Guid, DeleteProgress> DeletingProcesses;

        #endregion

        #region static constructor

        static BaseDeleteActionForm()
        {
            DeletingProcesses = new Dictionary<Guid, DeleteProgress>();
        }

        #endregion
        /// <summary>
        /// Gets or sets the array of selected entities used in removing operatoins.
        /// </summary>
        /// <value>The array of selected entities used in removing operatoins.</value>
        public Guid[] SelectedObjects
        {
            // An absent or non-array value yields an empty array, never null.
            get { return ViewState["SelectedObjects"] as Guid[] ?? new Guid[0]; }
            set { ViewState["SelectedObjects"] = value; }
        }

        /// <summary>
        /// Gets or sets the array of selected entity types used in removing operatoins.
        /// </summary>
        /// <value>The array of selected entity types used in removing operatoins.</value>
        public Guid[] SelectedTypes
        {
            get { return ViewState["SelectedTypes"] as Guid[] ?? new Guid[0]; }
            set { ViewState["SelectedTypes"] = value; }
        }

        protected ObjectInfo[] DeletedObjects
        {
            // Filled on each render by BuildLinksToAffectedObjects and kept in ViewState so that
            // Delete on the following postback removes exactly the list that was shown.
            get { return ViewState["DeletedObjects"] as ObjectInfo[] ?? new ObjectInfo[0]; }
            set { ViewState["DeletedObjects"] = value; }
        }

        /// <summary>
        /// Raises the <see cref="System.EventArgs"/> event.
        /// </summary>
        /// <param name="e"><see cref="System.EventArgs"/>Event arguments passed from webcontrol or webform infrastucture</param>
        protected override void OnLoad(EventArgs e)
        {
            //get selected items from passed context
            if (!IsPostBack)
            {
                // Only the first request reads the context; postbacks rely on the arrays already
                // stored in ViewState.
                GenericContext context = GetContext();
                SelectedObjects = context.SelectedObjects;
                SelectedTypes = context.SelectedTypes;

                if (ShouldReleaseContextOnLoad())
                {
                    ReleaseContext();
                }
            }
            base.OnLoad(e);
        }

        /// <summary>
        /// Raises the <see cref="System.EventArgs"/> event.
        /// </summary>
        /// <param name="e"><see cref="System.EventArgs"/>Event arguments passed from webcontrol or webform infrastucture</param>
        protected override void OnPreRender(EventArgs e)
        {
            RegisterAjaxResources(Page);
            BuildLinksToAffectedObjects();
            base.OnPreRender(e);
        }

        /// <summary>
        /// Internal and static so that DeletingProgressBar can register the same script and AJAX
        /// methods.
        /// </summary>
        internal static void RegisterAjaxResources(Page page)
        {
            ScriptHelper.RegisterScriptFile("/SPS/Forms/BaseDeleteActionForm.js");
            Utility.RegisterTypeForAjax(typeof(BaseDeleteActionForm), page);
        }

        private void BuildLinksToAffectedObjects()
        {
            // Subclasses may swap in their own builder, then register the relations that drive the
            // search through SetDataObjectsRelations.
            DataObjectRelationBuilder relationBuilder = CreateRelationBuilder();

            SetDataObjectsRelations(relationBuilder);

            List<Guid> objectForRemoval;
            // CollectRelatedObjects throws when either selected array is empty. objectForRemoval
            // comes back flat, with a type id followed by its object id: first the selected pairs,
            // then each related pair in the order it was found.
            DataObjectRelationBuilder.GroupedObjectsList relatedObjectsList = relationBuilder.CollectRelatedObjects(SelectedTypes, SelectedObjects, out objectForRemoval);
            DeletedObjects = GetObjectsFromArray(objectForRemoval);

            RenderAffectedObjects(relatedObjectsList);
        }

        /// <summary>
        /// Must register on the builder, through AddObjectRelation and AddFragmentRelation, the
        /// relation expressions that decide which dependent objects and fragments are collected.
        /// </summary>
        protected abstract void SetDataObjectsRelations(DataObjectRelationBuilder builder);

        protected virtual DataObjectRelationBuilder CreateRelationBuilder()
        {
            return new DataObjectRelationBuilder();
        }

        protected virtual void RenderAffectedObjects(DataObjectRelationBuilder.GroupedObjectsList list)
        { }

        protected virtual bool ShouldReleaseContextOnLoad()
        {
            return true;
        }

        protected void Delete()
        {
            Delete(DeletedObjects);
        }

        /// <summary>
        /// Reads the flat list two entries at a time, type then object, because i is incremented
        /// inside the loop as well; for example [t1, o1, t2, o2] gives two items, (t1, o1) and (t2,
        /// o2).
        /// </summary>
        private static ObjectInfo[] GetObjectsFromArray(IList<Guid> list)
        {
            List<ObjectInfo> items = new List<ObjectInfo>();
            for (int i = 0; i < list.Count; i++)
            {
                items.Add(new ObjectInfo(list[i], list[++i]));
            }
            return items.ToArray();
        }

        protected void Delete(ObjectInfo[] itemsToRemove)
        {
            try
            {
                // More than 15 items run in the background; for example 16 items get a process id
                // and a progress entry, while 15 are removed before the response.
                if (itemsToRemove.Length > 15)
                {
                    _processId = SequentialGuid.NewSqlGuid();
                    RemoveDelegate remover = new RemoveDelegate(RemoveDataItems);
                    lock (_lock)
                    {
                        // The entry is created before the delegate starts, so the first progress
                        // poll and the cancellation check in RemoveDataItems both find it.
                        DeletingProcesses[_processId.Value] = new DeleteProgress();
                    }
                    remover.BeginInvoke(itemsToRemove, null, null);
                }
                else
                {
                    RemoveDataItems(itemsToRemove);
                }
                // In the background case this returns a script that opens the progress window for
                // _processId.
                RegisterWindowClose(true);
            }
            catch (Exception e)
            {
                // Exceptions rethrown by a synchronous RemoveDataItems end up here and are shown
                // to the user as an alert.
                RegisterStartupAlert(e);
            }
        }

        private delegate void RemoveDelegate(ObjectInfo[] removedItems);

        protected virtual void OnDeleting(ObjectInfo[] itemsToRemove)
        { }

        protected virtual void OnDeleted(ObjectInfo[] itemsToRemove)
        { }

        /// <summary>
        /// Returns 100 when the id does not parse, is empty, or has no entry, which covers a
        /// finished or cancelled process. Returns the stored percentage while the process is
        /// running, and rethrows the stored exception once it has failed.
        /// </summary>
        [AjaxMethod]
        public static int GetProcessCompletionPercentage(String processId)
        {
            Guid processGuid = ConvertHelper.ParseGuid(processId, Guid.Empty);
            if (processGuid != Guid.Empty)
            {
                lock (_lock)
                {
                    DeleteProgress p;
                    if (DeletingProcesses.TryGetValue(processGuid, out p))
                    {
                        if (p.Error == null)
                        {
                            return p.Copmleted;
                        }
                        throw p.Error;
                    }
                }
            }
            return 100;
        }

        [AjaxMethod]
        public static void CancelRemovalProcess(String processId)
        {
            Guid processGuid = ConvertHelper.ParseGuid(processId, Guid.Empty);
            if (processGuid != Guid.Empty)
            {
                lock (_lock)
                {
                    if (DeletingProcesses.ContainsKey(processGuid))
                    {
                        DeletingProcesses.Remove(processGuid);
                    }
                }
            }
        }

        /// <summary>
        /// Shared progress record for one background delete; Copmleted runs from 0 to 100.
        /// </summary>
        private class DeleteProgress
        {
            private int _copmleted;

            private Exception _error;

            public DeleteProgress()
            {
                _copmleted = 0;
            }

            public int Copmleted
            {
                get { return _copmleted; }
                set { _copmleted = value; }
            }

            public Exception Error
            {
                get { return _error; }
                set { _error = value; }
            }
        }

        protected void RemoveDataItems(ObjectInfo[] removedItems)
        {
            List<Guid> objectIds = new List<Guid>();
            List<Guid> objectTypes = new List<Guid>();
            try
            {
                // All removals share one transaction; attachments and completion events are
                // handled only after this block has succeeded.
                using (SPSTransaction transaction = new SPSTransaction())
                using (SPSTransactionScope transactionScope = new SPSTransactionScope(transaction))
                {
                    OnDeleting(removedItems);
                    for (int index = 0; index < removedItems.Length; index++)
                    {
                        Guid typeId = removedItems[index].TypeId;
                        Guid objectId = removedItems[index].ObjectId;

                        // Pairs with an empty type or object id are skipped.
                        if (typeId == Guid.Empty || objectId == Guid.Empty) continue;

                        // Ids whose type is a known object type are loaded and deleted as SPS
                        // objects, along with their attachments and events; all other ids are
                        // deleted as fragments of that class.
                        if (SPSDataEngineSchemaReader.ObjectTypes.Contains(typeId))
                        {
                            SPSObject spsObject = ObjectRequest.GetSPSObject(typeId, objectId);

                            // The delete event goes out even when the object was not found, so a
                            // null spsObject can reach SendOnDeleteEvent.
                            EventService.Instance.SendOnDeleteEvent(spsObject);

                            if (spsObject != null)
                            {
                                spsObject.Delete(transaction);

                                // Only objects that were actually deleted are recorded, so
                                // attachment cleanup and the completion event cover just those.
                                objectIds.Add(objectId);
                                objectTypes.Add(typeId);
                            }
                        }
                        else
                        {
                            SPSFragment fragment = FragmentRequest.GetSPSFragment(typeId, objectId);
                            fragment.Delete(transaction);
                        }

                        if (_processId != null)
                        {
                            bool shouldCancel;
                            lock (_lock)
                            {
                                // The check runs after each item, so a cancel takes effect no
                                // later than the end of the current deletion.
                                shouldCancel = !DeletingProcesses.ContainsKey(_processId.Value);
                            }
                            if (shouldCancel)
                            {
                                if (transaction.DbTransaction != null)
                                {
                                    transaction.DbTransaction.Rollback();
                                }
                                // Clearing the lists keeps attachment removal and the completion
                                // event from running for the rolled-back items.
                                objectIds.Clear();
                                objectTypes.Clear();
                                break;
                            }
                            lock (_lock)
                            {
                                // Integer percentage of the items handled so far; for example
                                // after the 5th of 10 items, 100 * 5 / 10 = 50, and after the 1st
                                // of 3, 100 * 1 / 3 = 33.
                                DeletingProcesses[_processId.Value].Copmleted = 100 * (index + 1) / removedItems.Length;
                            }
                        }
                    }
                    transactionScope.Complete();
                }
            }
            catch (Exception e)
            {
                if (e is SPSSecurityException)
                {
                    // Security failures are wrapped in a localized message, with the original kept
                    // as the inner exception.
                    e = new ApplicationException(_resource.GetTypeString("SecurityDeleteError"), e);
                }
                if (_processId != null)
                {
                    lock (_lock)
                    {
                        // In the background case the error is stored rather than thrown, and the
                        // entry is left in place so the next poll of
                        // GetProcessCompletionPercentage rethrows it to the progress window.
                        DeletingProcesses[_processId.Value].Error = e;
                        return;
                    }
                }
                throw e;
            }
            try
            {
                for (int i = 0; i < objectTypes.Count; i++)
                {
                    // Attachments are removed in a separate step after the transaction, one object
                    // at a time.
                    DeleteAttachments(objectTypes[i], objectIds[i]);
                }

                OnDeleted(removedItems);

                SendOnDeleteComplete(objectTypes, objectIds);
            }
            finally
            {
                if (_processId != null)
                {
                    lock (_lock)
                    {
                        // Removing the entry makes later polls return 100, which closes the
                        // progress window.
                        if (DeletingProcesses.ContainsKey(_processId.Value)) DeletingProcesses.Remove(_processId.Value);
                    }
                }
                if (_processId == null)
                {
                    ClientSideReturnValue = String.Empty;
                    RegisterWindowClose(true);
                }
            }
        }

        private static void DeleteAttachments(Guid typeId, Guid id)
        {
            StorageService storage = new StorageService();
            // Each file's failure is logged as a warning and the loop goes on, so one bad
            // attachment does not stop the rest.
            List<DatabaseFile> files = storage.ListFiles(AttachmentList.GetFolderForSpsObject(typeId, id), null);
            foreach (DatabaseFile file in files)
            {
                try
                {
                    storage.DeleteFile(file.FileGuid);
                }
                catch (Exception ex)
                {
                    LoggerManager.GetLogger().WarnFormat("Failed to remove attachment {0}-{1} for TypeId:'{2}' ObjectId:{3}. Exception:{4}", file.FileGuid, file.Name, typeId, id, ex);
                }
            }
        }

        private static void SendOnDeleteComplete(List<Guid> typeIDs, List<Guid> objectIds)
        {
            // No event is sent when nothing was deleted, or when no OnDeleteCompleted event is
            // defined.
            if (typeIDs.Count > 0 && objectIds.Count > 0)
            {
                if (EventService.Instance.EventDefinitions.Contains(GenericObjectEvents.OnDeleteCompleted))
                {
                    EventOnDeleteCompleted e = (EventOnDeleteCompleted)EventService.Instance.EventDefinitions[GenericObjectEvents.OnDeleteCompleted].CreateInstance();
                    // The two arrays run in parallel: the object at position i has the type at
                    // position i.
                    e.ObjectID = objectIds.ToArray();
                    e.ObjectTypeID = typeIDs.ToArray();
                    EventService.Instance.SendEvent(e);
                }
            }
        }

        protected void BuildRelatedObjectsTable(HtmlTable table, DataObjectRelationBuilder.GroupedObjectsList objectsGroupedByType)
        {
            // An empty grouping hides the table instead of rendering it without rows.
            if (objectsGroupedByType.Count == 0)
            {
                table.Visible = false;
                return;
            }
            foreach (KeyValuePair<Guid, List<Guid>> item in objectsGroupedByType)
            {
                HtmlTableRow row = new HtmlTableRow();
                HtmlTableCell cell = new HtmlTableCell();
                row.Cells.Add(cell);
                table.Rows.Add(row);

                ObjectLink link = new ObjectLink();
                // Each row holds one link per type; the link carries every affected id of that
                // type and is labelled with the type's localized name.
                link.SelectedObjects.Add(item.Value, item.Key);
                link.Text = SPSDataEngineSchemaReader.TypeGetCultureInfo(item.Key);
                cell.Controls.Add(link);
            }
        }

        /// <summary>
        /// Creates the javascript code to register window closing.
        /// </summary>
        /// <param name="isCloseImmediately">if set to <c>true</c> window should be closed immediately when retriving client side information (e.g. modal dialog mode).</param>
        public override void RegisterWindowClose(bool isCloseImmediately)
        {
            if (_processId != null)
            {
                // The return value carries a command that opens the progress window with this
                // process id in its query string.
                ClientSideReturnValue = String.Format("[null,'True','DeletingFired','OpenModalWindow( \"/SPS/Forms/DeletingProgressBar.aspx?ProcessId={0}\", null, 340, 120, false )'];", _processId);
            }
            else
            {
                ClientSideReturnValue = "[null,'True','DeleteFired']";
            }
            string js = "<script>top.window.returnValue = " + ClientSideReturnValue + ";top.window.close();</script>";

            Page.Response.Write(js);
            // Ending the response stops the rest of the page, so the written script is the last
            // output the client gets.
            Page.Response.End();
            Page.Response.Close();
        }
    }
}
