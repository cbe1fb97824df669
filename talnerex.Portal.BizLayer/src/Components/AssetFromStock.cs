/*
 * On install, reserves a stock asset for an order recipient's booking; otherwise returns a given
 * asset to stock. Both cases link the asset to the change request's activity. On install, the
 * first available asset tied to the booking's SKU services is assigned to the recipient and set to
 * the reserved state, and a journal entry describing it is added to the change request. All calls
 * are serialized through one static lock.
 */
using System;
using System.Text;
using System.Data;
using System.Data.Common;
using Valnonex.BizLogic.Common;
using Valnonex.BizLogic.Common.Journal;
using Valnonex.Common;
using Valnonex.Common.Html;
using Valnonex.Contracts.Platform.Journal;
using talnerex.SPS.Contracts.Portal.ServiceContracts;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.DataReader;
using talnerex.SPS.Security;
using talnerex.Portal.BizLayer;
using talnerex.Portal.Common.DataContracts;
using Valnonex.Resources;

namespace talnerex.Portal.BizLayer.Components
{
    public class AssetFromStock
    {
        /// <summary>
        /// Shared by all callers in the process, so two installs through this method cannot both
        /// read the same available asset before one of them reserves it.
        /// </summary>
        private static object lockObject = new object();
        private static string _assetClassName = "SPSAssetClassBase";
        /// <summary>
        /// These values are written to T(SPSCommonClassBase).State, and GetAssetId only finds
        /// assets whose state equals the available one.
        /// </summary>
        private static int _assetAvailableState = 702;
        private static int _assetReservedState = 704;

        /// <summary>
        /// Assigns the asset for the specified order recipient.
        /// </summary>
        /// <param name="changeID">The change request ID.</param>
        /// <returns>Id of assigned asset.</returns>
        public static Guid AssignAsset(AssetFromStockInfo info, Guid changeID, bool isInstall)
        {
            lock (lockObject)
            {
                // Install looks up an asset for the booking; a return uses the asset id from info
                // as given.
                var assetId = isInstall ? GetAssetId(info.BookingID) : info.AssetID;

                // Guid.Empty means no available asset on install, or no asset in info on return;
                // either way nothing is changed.
                if (assetId == Guid.Empty)
                {
                    throw new ApplicationException("Available asset was not found");
                }

                Guid typeId = ConvertHelper.ParseGuid(ClassReader.GetValue(_assetClassName, assetId, @"T(SPSCommonClassBase).TypeID"));
                Guid objectId = ConvertHelper.ParseGuid(ClassReader.GetValue(_assetClassName, assetId, @"[Expression-ObjectID]"));
                // The change request's related activity; the asset gets a reference to it on
                // install and on return alike.
                Guid taskObjectId = ConvertHelper.ParseGuid(ObjectReader.GetValue("SVMChangeRequestType", changeID, @"RelatedSPSActivityClassBase.ID"));
                var spsObject = ObjectRequest.GetSPSObject(typeId, objectId);

                if (isInstall)
                {
                    spsObject[_assetClassName]["AssignedUser"] = info.OrderRecipientID;
                    spsObject["SPSCommonClassBase"]["State"] = _assetReservedState;
                    spsObject.Related["SPSCommonClassBase", "ServiceBookings"].AddRef(info.BookingID);
                }
                else
                {
                    spsObject[_assetClassName]["AssignedUser"] = System.DBNull.Value;
                    spsObject["SPSCommonClassBase"]["State"] = _assetAvailableState;
                }

                spsObject.Related["SPSCommonClassBase", "Tasks"].AddRef(taskObjectId);

                // safe the changed object
                spsObject.Update();

                // Only install writes a journal entry: the resource format is filled with the
                // object id, name and inventory number, then converted to HTML.
                if (isInstall)
                {
                    // write journal entry for change with information about the assigned asset
                    string assetObjectId = ConvertHelper.ParseString(spsObject[_assetClassName]["ObjectID"], string.Empty);
                    string inventoryNumber = ConvertHelper.ParseString(spsObject[_assetClassName]["InventoryNumber"], string.Empty);
                    string assetName = ConvertHelper.ParseString(spsObject[_assetClassName]["Name"], string.Empty);
                    string journalEntryText = string.Format(GRM.GetString(typeof(AssetFromStock), @"ChangeJournalEntry"), assetObjectId, assetName, inventoryNumber);
                    string htmlEncodedText = HtmlConverter.ConvertPlainTextToHtml(journalEntryText);
                    var journalEntry = new JournalEntry(changeID, SVMConst.ChangeRequestTypeId, 0) { Comments = htmlEncodedText };
                    JournalManager.AddJournalEntry(journalEntry);
                }

                return assetId;
            }
        }

        /// <summary>
        /// Retrieves first available asset with the specified product assigment.
        /// Note: Asset state must be 'available'.
        /// </summary>
        /// <param name="bookingId">The booking ID.</param>
        /// <returns>asset ID</returns>
        private static Guid GetAssetId(Guid bookingId)
        {
            Guid assetId = Guid.Empty;

                FragmentRequestBase logon = new FragmentRequestBase(_assetClassName, ColumnSelectOption.SimpleColumns, @"ID")
                {
                    Where = String.Format(@"SKU.Services.Bookings.ID = '{0}' and T(SPSCommonClassBase).State = {1}", bookingId, _assetAvailableState)
                };
                    logon.Load();
                DataRowCollection rows = logon.DataSet.Tables[logon.SelectTableName].Rows;
                // The query sets no ordering, so the first row is whichever one the load returns
                // first. With no row the result stays Guid.Empty, which AssignAsset turns into an
                // exception.
                if (rows.Count > 0)
                {
                    assetId = ConvertHelper.ParseGuid(rows[0]["ID"], Guid.Empty);
                }
            return assetId;
        }
    }
}
