/*
 * Backs a service property dialog by linking its user-control code, client script and
 * Ajax-callable server methods. On load, the base control creates or reuses per-dialog custom data
 * and registers two script functions that call its static Ajax methods. When the service is saved,
 * UpdateServiceCatalogItems loads the session copy of the object, walks its group relation rows,
 * creates catalog items for added rows and deletes them for removed rows. Other Ajax methods drop
 * provisioning references kept in the user profile and test whether a workflow component has a
 * configuration form type. The derived ServiceElements control makes assignment rows in its grid
 * read-only and, when a row is batch-deleted, strips that element from the other rows' subscriber
 * and providing relations.
 */
using Ajax;
using Infragistics.WebUI.UltraWebGrid;
using Infragistics.WebUI.UltraWebToolbar;
using Valnonex.BizLogic.Common.UserProfile;
using Valnonex.Contracts.Platform.General;
using Valnonex.ServiceCatalog.Contracts;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using Valnonex.ServiceCatalog.Contracts.ServiceContracts;
using Valnonex.ServiceRepository.Contracts;
using Valnonex.Services.Client;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Web.UI;
using talnerex.SPS.BizLayer.Common;
using talnerex.SPS.BizLayer.Services.ObjectWriter;
using talnerex.SPS.Contracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;
using talnerex.SPS.WebUI.Resources;
using HttpSessionStateRequirement = Ajax.HttpSessionStateRequirement;
using static talnerex.SPS.WebUI.Components.Logic.ContentGridColumnSorting;

namespace talnerex.Portal.WebUI.DlgControls.ServiceCommon
{
public class ServiceBaseUserControl : PropertyDialogUserControlEx
{
    #region Attributes
    /// <summary>
    /// Custom data for this dialog, kept under the key "PortalDisplayCustomData". It is assigned in
    /// OnLoad before base.OnLoad runs, so it is null until OnLoad has executed.
    /// </summary>
    protected ServiceCustomData ew;
    #endregion

    /// <summary>
    ///  Raises the <see cref="E:System.Web.UI.Control.Load" /> event.
    /// </summary>
    /// <param name="e">The <see cref="T:System.EventArgs" /> object that contains the event data.</param>
    protected override void OnLoad(EventArgs e)
    {
        // Fragments and custom data values will be initialized only one time, only if the object is opened the first time.
        if ( GetCustomData( "PortalDisplayCustomData" ) == null )
        {
            // Reads the State column of the common class as the initial tab index. A missing or
            // non-numeric value becomes -1, and "2" becomes 2.
            int objTabIndex = ConvertHelper.ParseInt( DataObject["SpsCommonClassBase"]["State"], -1 );
            // The cast assumes the hosting page is a DataObjectDlg; any other page type throws
            // InvalidCastException here. The flag is true only for the OpenObject action.
            bool opencontext =
                ((DataObjectDlg)Page).Action ==
                FormAction.OpenObject;
            // The instance returned by RegisterCustomData is kept, not the local new one, so later
            // requests can read the same object back through GetCustomData.
            ew = (ServiceCustomData)RegisterCustomData( "PortalDisplayCustomData", new ServiceCustomData( opencontext, objTabIndex ) );
        }
        else
        {
            // On later requests the stored instance is reused, so its tab index and open flag keep
            // the values from the first load.
            ew = (ServiceCustomData)GetCustomData( "PortalDisplayCustomData" );
        }

        // Creates the client-side proxy named ServiceBaseUserControl, which both script blocks
        // below depend on to reach ClearSessionValue and UpdateServiceCatalogItems.
        Ajax.Utility.RegisterTypeForAjax(typeof(ServiceBaseUserControl), Page);

        if( !Page.ClientScript.IsClientScriptBlockRegistered( "RefreshProvisioningScript" ) )
        {
            // Embeds this object's ID in CustomCloseObjectSession, which asks the server to clear
            // the provisioning entry for the object and returns false. The doubled braces are how
            // string.Format emits literal braces.
            Page.ClientScript.RegisterClientScriptBlock( GetType(), "RefreshProvisioningScript",
                string.Format( @"function CustomCloseObjectSession()
									{{
										ServiceBaseUserControl.ClearSessionValue('{0}');
										return false;
									}}", DataObject.ObjectID ), true );
        }

        if( !Page.ClientScript.IsClientScriptBlockRegistered( "OnServiceSaving" ) )
        {
            // OnServiceSaving makes a synchronous call with the object ID and the client's
            // g_SessionID and alerts any non-empty message. It always returns true, so saving goes
            // on even after an error text is shown.
            Page.ClientScript.RegisterClientScriptBlock( this.GetType(), "OnServiceSaving", string.Format( @"function OnServiceSaving()
									{{
										var msg = ServiceBaseUserControl.UpdateServiceCatalogItems('{0}',g_SessionID);
                                        if (msg.value && msg.value != '') {{
                                            alert(msg.value);
                                        }}
                                        return true;
									}}", DataObject.ObjectID ), true );
        }

        // The base load runs last, after ew is set and the scripts are registered.
        base.OnLoad(e);
    }

    [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
    public static string UpdateServiceCatalogItems(string mainObjectId, string objectSessionIdString)
    {
        // The session ID sent by the client selects the object. An unparseable or empty ID returns
        // an empty message, and no session is fetched or released.
        Guid objectSessionId = ConvertHelper.ParseGuid(objectSessionIdString, Guid.Empty);
        string message = "";
        if ( objectSessionId == Guid.Empty ) return message;
        try
        {
            // Fetches the in-session copy of the object through ObjectWriter, including the
            // relation rows the dialog has changed but not yet saved.
            SPSObject serviceObject = ObjectWriter.Instance.GetSessionObject( objectSessionId,
                500000 );
            AddServiceCatalogs( serviceObject, out message );
        }
        catch( Exception exception )
        {
            // Any failure, including one thrown while fetching the session object, returns the
            // full exception text, and the save script shows it in an alert.
            message = exception.ToString();
        }
        finally
        {
            // The session is released on success and on failure alike, once the ID has parsed.
            ObjectWriter.Instance.ReleaseSession( objectSessionId );
        }
        return message;
    }

    private static void AddServiceCatalogs(SPSObject serviceObject, out string message)
    {
        // Each handled row overwrites message through its out parameter, so only the last handled
        // row decides the result. If an added row is followed by a deleted row, the result is
        // empty.
        message = "";
        // The service's own ID is the parent for the catalog lookups, or Guid.Empty when it is
        // missing.
        Guid parentId = ConvertHelper.ParseGuid( serviceObject["SPSArticleClassBase"]["ID"], Guid.Empty );

        Guid serviceTypeGroupID = SPSDataEngineSchemaReader.TypeGetIDFromName( "SPSArticleTypeGroup" );
        Guid serviceTypeBundle = SPSDataEngineSchemaReader.TypeGetIDFromName( "SVCServiceTypeBundle" );
        Guid serviceTypeConfigGroup = SPSDataEngineSchemaReader.TypeGetIDFromName( "SVCServiceTypeConfigGroup" );
        // Only objects of the group, bundle or config-group types are processed. For any other
        // type the method returns with an empty message.
        if (serviceObject.TypeID == serviceTypeGroupID || serviceObject.TypeID == serviceTypeBundle || serviceObject.TypeID == serviceTypeConfigGroup)
        {
            // When the relation table was never loaded, nothing can have changed in it, so no
            // catalog work is done.
            if( serviceObject.IsClassTableLoaded( "SPSArticleGroupClassArticle" ) )
            {
                int count = serviceObject.GetFragmentCount( "SPSArticleGroupClassArticle" );
                for( int i = 0; i < count; i++ )
                {
                    var serviceGroupRelationRow = serviceObject["SPSArticleGroupClassArticle", i];
                    if( serviceGroupRelationRow == null )
                    {
                        continue;
                    }

                    // Rows in the Unchanged or Modified state match no case and are left alone.
                    switch( serviceGroupRelationRow.RowState )
                    {
                        case DataRowState.Added:
                            {
                                AddCatalogItemForServiceElement( out message, parentId, serviceGroupRelationRow );
                            }
                            break;
                        // Detached rows are treated the same as deleted ones.
                        case DataRowState.Detached:
                        case DataRowState.Deleted:
                            {
                                DeleteCatalogItemForServiceElement( out message, parentId, serviceGroupRelationRow );
                            }
                            break;
                    }
                }
            }
        }
    }

    private static void DeleteCatalogItemForServiceElement(out string message, Guid parentId, DataRow groupRelationDataRow)
    {
        // The Original version is read because ADO.NET throws DeletedRowInaccessibleException when
        // reading current values of a Deleted row.
        var serviceId = ConvertHelper.ParseGuid( groupRelationDataRow["Article", DataRowVersion.Original], Guid.Empty );

        message = "";
        // Deletes the portfolio items for the removed article whose Parent is one of the items
        // belonging to the group itself. These are the children that
        // AddCatalogItemForServiceElement creates.
        var cmdSelectBase =
            new DeleteQueryCommand(
                SPSDataEngineSchemaReader.ClassGetIDFromName( "SVCPortfolioClassServiceItem" ),
                string.Format( "Service='{0}' AND (Parent IN SUBQUERY(SVCPortfolioClassServiceItem AS p, p.ID, p.Service = '{1}'))", serviceId, parentId ) );
        cmdSelectBase.Execute();
    }

    private static void AddCatalogItemForServiceElement(out string message, Guid parentId, DataRow groupRelationDataRow )
    {
        // The article is the element being added to the group, and serviceGroup is the relation
        // row's own ID. That ID is stored on each new catalog item.
        Guid serviceId = ConvertHelper.ParseGuid( groupRelationDataRow["Article"], Guid.Empty );
        Guid serviceGroup = ConvertHelper.ParseGuid( groupRelationDataRow["ID"], Guid.Empty );
        List<CatalogItem> catalogItems = new List<CatalogItem>();

        message = "";
        // Without both IDs nothing is created and message stays empty.
        if( parentId != Guid.Empty && serviceId != Guid.Empty )
        {
            // Loads the group's top-level portfolio items (Parent IS NULL) with their own ID and
            // the ID of the object that holds them, which is used as the catalog.
            DataTable catalogsFromTable = FragmentRequestBase.SimpleLoad( SPSDataEngineSchemaReader.ClassGetIDFromName("SVCPortfolioClassServiceItem"),
                                                        "ID, [Expression-ObjectID] as ObjectID",
                                                        string.Format( "Service='{0}' AND Parent IS NULL", parentId ) );

            // When the group is in no catalog, the method returns early and reports nothing.
            if (catalogsFromTable.Rows.Count == 0) return;

            for( int i = 0; i < catalogsFromTable.Rows.Count; i++ )
            {
                // Each top-level item gets one new child for the element, created hidden and
                // without a custom price. For example, a group found in two catalogs yields two
                // CatalogItems, one under each of its items.
                var catalogItem = new CatalogItem
                      {
                          Parent = ConvertHelper.ParseGuid( catalogsFromTable.Rows[i]["ID"], Guid.Empty ),
                          CatalogId = ConvertHelper.ParseGuid( catalogsFromTable.Rows[i]["ObjectID"], Guid.Empty ),
                          ServiceId = serviceId,
                          CustomPrice = false,
                          Visible = false,
                          ServiceGroup = serviceGroup
                      };

                catalogItems.Add( catalogItem );
            }

            // All items are sent in one call to the catalog service.
            GenericServiceFactory.ExecuteRest<ICatalogService>(svc => svc.CreateCatalogItems(catalogItems.ToArray()));

            // A localized confirmation is returned only when the create call completes.
            message = GRM.GetString( typeof( ServiceBaseUserControl ), "ServicesAddedWithCatalogItems" );
        }
    }
    #region Process handling

    /// <summary>
    /// Remove the OM_ObjectProvisioning instance from session
    /// </summary>
    [AjaxMethod( HttpSessionStateRequirement.ReadWrite )]
    public static void ClearSessionValue( string mainObjectId )
    {
        // new Guid throws FormatException on a malformed ID and ArgumentNullException on null.
        var serviceId = new Guid( mainObjectId );
        ClearProvisioningObjectSession( serviceId );
    }

    /// <summary>
    /// Remove the OM_ObjectProvisioning instance from session.
    /// </summary>
    /// <param name="mainDataObjectId"></param>
    public static void ClearProvisioningObjectSession( Guid mainDataObjectId )
    {
        // The profile property maps main object IDs to provisioning container references. When it
        // is absent, there is nothing to clear.
        if( !UserProfileManager.Instance.ContainsKey( "ProvisioningObjectSessionId" ) )
        {
            return;
        }
        var provisioningObjectSessionIds = UserProfileManager.Instance.GetProperty<SerializableDictionary<Guid, Guid>>( "ProvisioningObjectSessionId" );

        if( provisioningObjectSessionIds.ContainsKey( mainDataObjectId ) )
        {
            Guid provisioningObjectReference = provisioningObjectSessionIds[mainDataObjectId];

            // An empty reference skips clearing the container, but the map entry is still removed.
            if( provisioningObjectReference != Guid.Empty )
            {
                SessionDataContainerHelper.Clear( provisioningObjectReference );
            }
            provisioningObjectSessionIds.Remove( mainDataObjectId );
            // A non-empty map is written back. The property is removed with the last entry, so the
            // ContainsKey check above returns early on the next call.
            if( provisioningObjectSessionIds.Count > 0 )
            {
                UserProfileManager.Instance.SetProperty( "ProvisioningObjectSessionId", provisioningObjectSessionIds );
            }
            else
            {
                UserProfileManager.Instance.Remove( "ProvisioningObjectSessionId" );
            }
        }
    }

    [AjaxMethod( HttpSessionStateRequirement.ReadWrite )]
    public static bool ProvisioningContainsConfigurationForm( string provisioning)
    {
        // An unparseable or empty ID answers false without querying.
        var provisioningId = ConvertHelper.ParseGuid( provisioning, Guid.Empty );
        if ( provisioningId == Guid.Empty ) return false;

        // COALESCE takes the workflow configuration's form type and falls back to the descriptor's
        // form type when the first is null.
        var cmdSelectBase = new FragmentRequestBase( "PLSLWorkflowComponentClassCommon", ColumnSelectOption.Expression,
                                                     "COALESCE(WorkflowConfiguration.ConfigurationFormTypeID, T(PLWEWorkflowDescriptorClassBase).ConfigurationFormTypeID) as ConfigurationFormTypeID" );
        cmdSelectBase.Where = String.Format( "ID = '{0}'", provisioningId );
        cmdSelectBase.Load();

        DataRowCollection rows = cmdSelectBase.DataSet.Tables[cmdSelectBase.SelectTableName].Rows;
        // When no row is found, the result is Guid.Empty, which makes the method return false.
        Guid ConfigurationFormTypeID = rows.Count > 0 ? ConvertHelper.ParseGuid(rows[0]["ConfigurationFormTypeID"], Guid.Empty) : Guid.Empty;

        return ConfigurationFormTypeID != Guid.Empty;
    }
    #endregion
}

public class ServiceElements : ServiceBaseUserControl
{
    #region Attributes
    /// <summary>
    /// The grid of group relation rows whose events are wired in OnInit and whose toolbar is
    /// adjusted in Render.
    /// </summary>
    protected SpsMultiFragmentGridEx SPSArticleGroupClassArticle;
    /// <summary>
    /// Layout column IDs that InitializeRowHandler compares with the grid layout to choose the
    /// source field for each attribute cell.
    /// </summary>
    internal static Guid ColumnServiceGroupID = new Guid("50EABC73-93C7-45C7-85DA-72053D13E6D1");
    internal static Guid ColumnServiceID = new Guid("0613C7BC-70D2-47C6-8D3C-694AF2D98D5A");
    internal static Guid ColumnMandatoryID = new Guid("043437E8-96A5-4F8B-9A42-654C64ED948C");
    internal static Guid ColumnHiddenID = new Guid("4D1F2AA7-7584-4258-87CF-3145314BD8E0");
    internal static Guid ColumnPaymentID = new Guid("F2249F04-7DBD-4440-96D9-154BC1BBA34D");
    internal static Guid ColumnDependencyID = new Guid("B16B558A-52D0-4A25-BD01-4732A897AC64");
    internal static Guid ColumnTypeID = new Guid("2b02342a-b796-44db-8188-c648b2e6470f");
    internal static Guid ColumnTargetID = new Guid("1dcb2c50-2d13-40fe-8fe2-68dac4f1bfc2");
    #endregion

    #region Initializations

    protected override void OnInit(EventArgs e)
    {
        // The handlers are attached before base.OnInit, so they are in place before the grid binds
        // any rows.
        SPSArticleGroupClassArticle.Grid.InitializeRow += InitializeRowHandler;
        SPSArticleGroupClassArticle.Grid.DeleteRowBatch += GridDeleteRowBatch;
        base.OnInit(e);
    }
    #endregion

    #region Render

    protected override void Render(HtmlTextWriter writer)
    {
        // FromKeyButton can return null when the toolbar has no such key, so each use below is
        // guarded.
        TBarButton addButton = SPSArticleGroupClassArticle.Toolbar.Items.FromKeyButton("New");
        if( addButton != null )
        {
            addButton.Text = GetPageString( "Add" );
        }

        // ManagedBy defaults to 0 when missing. Only a value of 10 disables the Add and Remove
        // buttons.
        bool isSingleService = ConvertHelper.ParseInt( DataObject["SPSArticleClassBase"]["ManagedBy"], 0 ) == 10;
        if( isSingleService )
        {
            TBarButton removeButton = SPSArticleGroupClassArticle.Toolbar.Items.FromKeyButton("Remove");
            if( removeButton != null )
            {
                removeButton.Enabled = false;
            }
            if( addButton != null )
            {
                addButton.Enabled = false;
            }
        }

        base.Render(writer);
    }

    private void InitializeRowHandler(object sender, RowEventArgs e)
    {
        // Each grid row is bound to a DataRowView, so the cast exposes the underlying DataRow.
        var row = (DataRowView)e.Data;
        // Only rows that have a non-null Assignment_ID are changed. Other rows keep their default
        // editing.
        if ( row.Row.Table.Columns.Contains( "Assignment_ID" ) && row.Row[ "Assignment_ID" ] != DBNull.Value)
        {
            // Maps a layout display name to the value for that column. Hashtable.Add throws
            // ArgumentException if two matched layout columns share a display name.
            Hashtable assignedValues = new Hashtable();

            // The class layout lists every column with its ID and display name. Each ID that
            // matches one of the static column IDs picks which data field fills that column.
            foreach (ContentGridColumnPositionRow col in GridLayoutManager.GetColumns(SPSDataEngineSchemaReader.ClassGetIDFromName( "SPSArticleGroupClassArticle" )).ContentGridColumnPosition)
            {
                if (col.ID == ColumnServiceGroupID)
                {
                    assignedValues.Add(
                        col.DisplayColumnName,
                        row.Row["SetName"]);
                }
                else if (col.ID == ColumnServiceID)
                {
                    assignedValues.Add(
                        col.DisplayColumnName,
                        row.Row["Assignment_Service"]);
                }
                else if (col.ID == ColumnTypeID)
                {
                    assignedValues.Add(
                        col.DisplayColumnName,
                        row.Row["Assignment_Type"]);
                }
                else if (col.ID == ColumnTargetID)
                {
                    assignedValues.Add(
                        col.DisplayColumnName,
                        row.Row["Assignment_Target"]);
                }
                else if (col.ID == ColumnMandatoryID)
                {
                    assignedValues.Add(
                        col.DisplayColumnName,
                        row.Row["IsMandatory"]);
                }
                else if (col.ID == ColumnHiddenID)
                {
                    assignedValues.Add(
                        col.DisplayColumnName,
                        row.Row["Hidden"]);
                }
                else if (col.ID == ColumnPaymentID)
                {
                    assignedValues.Add(
                        col.DisplayColumnName,
                        row.Row["PriceType"]);
                }
            }

            // Makes every cell except Selected read-only. Attribute expression cells whose header
            // text equals a collected display name get that value.
            foreach (UltraGridCell cell in e.Row.Cells)
            {
                if (cell.Key != "Selected")
                {
                    cell.AllowEditing = AllowEditing.No;
                }

                if (cell.Key.StartsWith("Expression_Attr"))
                {
                    if (assignedValues.ContainsKey(cell.Column.HeaderText))
                    {
                        // The value is set both on the cell text and on the bound DataRow, so the
                        // data set holds the same value the grid shows.
                        e.Row.Cells.FromKey(cell.Key).Text = assignedValues[cell.Column.HeaderText].ToString();
                        row.Row[cell.Key] = assignedValues[cell.Column.HeaderText];
                    }
                }
            }

            //Reset all columns beside 'Selected' to be ReadOnly
            foreach (UltraGridCell cell in e.Row.Cells)
            {
                if (cell.Key != "Selected")
                {
                    cell.AllowEditing = AllowEditing.No;
                }
            }
        }
    }

    private void GridDeleteRowBatch(object sender, RowEventArgs e)
    {
        RemoveRelationGroupFromTargetSubscribersServices(e);
    }

    private void RemoveRelationGroupFromTargetSubscribersServices(RowEventArgs e)
    {
        // Rows.Find uses the table's primary key with the grid row's DataKey and returns null when
        // no row matches, in which case nothing is changed.
        var serviceElementRow = DataObject.ObjectDataSet.Tables["SPSArticleGroupClassArticle"].Rows.Find(e.Row.DataKey);

        if (serviceElementRow == null)
        {
            return;
        }
        Guid serviceElementGuid = ConvertHelper.ParseGuid(serviceElementRow["ID"], Guid.Empty);

        if (serviceElementGuid != Guid.Empty)
        {
            int fragmentCount = DataObject.GetFragmentCount("SPSArticleGroupClassArticle");
            for (int i = 0; i < fragmentCount; i++)
            {
                // Deleted fragments are skipped because their current values can't be read, and
                // the element being removed is skipped as well.
                DataRow fragment = DataObject["SPSArticleGroupClassArticle", i];

                if (fragment.RowState == DataRowState.Deleted)
                {
                    continue;
                }

                // The cast requires ID to hold a Guid and throws InvalidCastException on DBNull.
                var fragmentGuid = (Guid)fragment["ID"];

                if (fragmentGuid == serviceElementGuid)
                {
                    continue;
                }

                // When this element is a fragment's only subscriber reference, removing it leaves
                // none, so TargetSourceType is set to 10 once the reference is dropped.
                int subscriberRefCount = DataObject.Related["SPSArticleGroupClassArticle", "TargetSubscribersServices", i].GetRef( fragmentGuid ).Count;
                // Drops the removed element from fragment i's subscriber and providing relations.
                DataObject.Related["SPSArticleGroupClassArticle", "TargetSubscribersServices", i].RemoveRef( serviceElementGuid, fragmentGuid );
                DataObject.Related["SPSArticleGroupClassArticle", "TargetProvidingServices", i].RemoveRef( serviceElementGuid, fragmentGuid );
                // The recount confirms the reference really went away. If a fragment had one
                // subscriber reference to some other element, the count stays 1 and
                // TargetSourceType is left unchanged.
                if( subscriberRefCount == 1 && DataObject.Related["SPSArticleGroupClassArticle", "TargetSubscribersServices", i].GetRef( fragmentGuid ).Count == 0 )
                {
                    fragment["TargetSourceType"] = 10;
                }
            }
        }
    }
    #endregion
}
}
