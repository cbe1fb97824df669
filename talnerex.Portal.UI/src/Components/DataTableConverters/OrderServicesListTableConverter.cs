/*
 * Flattens service bookings into one DataTable whose columns come from a fixed list of
 * PropertyMapping entries, walking each booking's ChildServices recursively. ConvertToDataTable
 * builds the columns from GetPropertiesMapping and passes that array and a reflected property list
 * to FillBookingsDataRow, which fills one object array per booking in mapping order. Mappings with
 * a property path are read from the booking by reflection. Mappings with an empty path are set
 * case by case on column name, using the first child flagged as an additional installation service
 * or a currency looked up by code. Parent rows go in before their children, so the table lists
 * bookings depth-first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using talnerex.Portal.Client;
using talnerex.Portal.Common;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.Common.Utility;
using talnerex.Portal.UI.ExtensioMethods;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.Portal.UI.Components.DataTableConverters
{
    /// <summary>
    /// Converts service bookings, including their child bookings,
    /// into the DataTable used by the order services list.
    /// </summary>
    internal class OrderServicesListTableConverter
    {
        /// <summary>
        /// Builds a new array on every call. Its order is both the column order of the table and
        /// the index order of every row's value array, so reordering entries changes both together.
        /// ColumnName must be unique, because a DataTable rejects a second column with the same
        /// name. PropertyName may repeat: ChargeType feeds three columns, and Price and
        /// ServiceIDString two each.
        /// </summary>
        private static PropertyMapping[] GetPropertiesMapping()
        {
            // Each PropertyName is a public property of ServiceBookingInfo, a dotted path that
            // starts at one (such as Service.TargetType), or empty. An empty name never matches a
            // property, so that column stays unset unless FillBookingsDataRow or
            // FillAdditionalServiceInfo assigns it by column name.
            PropertyMapping[] mappings = new PropertyMapping[] {
              new PropertyMapping(){ ColumnName = "BookingID", ColumnType = typeof(string), PropertyName = "BookingID" }
            , new PropertyMapping(){ ColumnName = "ServiceID", ColumnType = typeof(string), PropertyName = "ServiceIDString" }
            , new PropertyMapping(){ ColumnName = "ID", ColumnType = typeof(Guid), PropertyName = "FragmentID" }
            , new PropertyMapping(){ ColumnName = "ItemID", ColumnType = typeof(Guid), PropertyName = "ObjectID" }
            , new PropertyMapping(){ ColumnName = "ServiceArticleID", ColumnType = typeof(string), PropertyName = "ServiceIDString" }
            , new PropertyMapping(){ ColumnName = "ServiceFormObjectID", ColumnType = typeof(Guid), PropertyName = "CustomFormObjectId" }
            , new PropertyMapping(){ ColumnName = "ServiceFormTypeID", ColumnType = typeof(Guid), PropertyName = "CustomFormTypeId" }
            , new PropertyMapping(){ ColumnName = "TechnicalTarget", ColumnType = typeof(Guid), PropertyName = "TargetID" }
            , new PropertyMapping(){ ColumnName = "ServiceTargetType", ColumnType = typeof(int), PropertyName = "Service.TargetType" }
            , new PropertyMapping(){ ColumnName = "AdditionalInstallationService", ColumnType = typeof(int), PropertyName = "AdditionalInstallationService" }
            , new PropertyMapping(){ ColumnName = "PaymentMethod", ColumnType = typeof(int), PropertyName = "PaymentMethod" }
            , new PropertyMapping(){ ColumnName = "PaymentMethodDisplay", ColumnType = typeof(string), PropertyName = "PaymentMethodDisplayString" }
            , new PropertyMapping(){ ColumnName = "PaymentCycle", ColumnType = typeof(int), PropertyName = "PaymentCycle" }
            , new PropertyMapping(){ ColumnName = "PaymentCycleDisplay", ColumnType = typeof(string), PropertyName = "PaymentCycleDisplayString" }
            , new PropertyMapping(){ ColumnName = "ServiceSetPriceType", ColumnType = typeof(int), PropertyName = "PriceType" }
            , new PropertyMapping(){ ColumnName = "ServiceSetAdditionalCharge", ColumnType = typeof(decimal), PropertyName = "Price" }
            , new PropertyMapping(){ ColumnName = "ServiceSetSurcharge", ColumnType = typeof(decimal), PropertyName = "Surcharge" }
            , new PropertyMapping(){ ColumnName = "SetPaymentMethod", ColumnType = typeof(int), PropertyName = "Parent.PaymentMethod" }
            , new PropertyMapping(){ ColumnName = "SetPaymentMethodDisplay", ColumnType = typeof(string), PropertyName = "Parent.PaymentMethodDisplayString" }
            , new PropertyMapping(){ ColumnName = "SetPaymentCycle", ColumnType = typeof(int), PropertyName = "Parent.PaymentCycle" }
            , new PropertyMapping(){ ColumnName = "SetPaymentCycleDisplay", ColumnType = typeof(string), PropertyName = "Parent.PaymentCycleDisplayString" }
            , new PropertyMapping(){ ColumnName = "ServiceAmount", ColumnType = typeof(decimal), PropertyName = "Price" }
            , new PropertyMapping(){ ColumnName = "OrderAmount", ColumnType = typeof(int), PropertyName = "OrderAmount" }
            , new PropertyMapping(){ ColumnName = "ServiceName", ColumnType = typeof(string), PropertyName = "ServiceName" }
            , new PropertyMapping(){ ColumnName = "ServiceElementID", ColumnType = typeof(Guid), PropertyName = "ServiceElementID" }
            , new PropertyMapping(){ ColumnName = "InstallationCharge", ColumnType = typeof(int), PropertyName = "ChargeType" }
            , new PropertyMapping(){ ColumnName = "ServiceInstallationCharge", ColumnType = typeof(decimal), PropertyName = "AdditionalInstallationCharge" }
            , new PropertyMapping(){ ColumnName = "InstallationServiceID", ColumnType = typeof(Guid), PropertyName = "" }
            , new PropertyMapping(){ ColumnName = "AdditionalInstallationServiceName", ColumnType = typeof(string), PropertyName = "" }
            , new PropertyMapping(){ ColumnName = "AmountInstallation", ColumnType = typeof(int), PropertyName = "" }
            , new PropertyMapping(){ ColumnName = "InstallationServiceAmount", ColumnType = typeof(decimal), PropertyName = "" }
            , new PropertyMapping(){ ColumnName = "InstallationServiceArticleID", ColumnType = typeof(string), PropertyName = "" }
            , new PropertyMapping(){ ColumnName = "AdditionalServiceFormObjectID", ColumnType = typeof(Guid), PropertyName = "" }
            , new PropertyMapping(){ ColumnName = "AdditionalServiceFormTypeID", ColumnType = typeof(Guid), PropertyName = "" }
            , new PropertyMapping(){ ColumnName = "AdditionalServiceTargetType", ColumnType = typeof(int), PropertyName = "Service.InstallationService.TargetType" }
            , new PropertyMapping(){ ColumnName = "AdditionalServiceTechnicalTarget", ColumnType = typeof(int), PropertyName = "" }
            , new PropertyMapping(){ ColumnName = "AdditionalInstallationServicePaymentMethod", ColumnType = typeof(int), PropertyName = "" }
            , new PropertyMapping(){ ColumnName = "AdditionalInstallationServicePaymentMethodString", ColumnType = typeof(string), PropertyName = "" }
            , new PropertyMapping(){ ColumnName = "AdditionalInstallationServicePaymentCycle", ColumnType = typeof(int), PropertyName = "" }
            , new PropertyMapping(){ ColumnName = "AdditionalInstallationServicePaymentCycleString", ColumnType = typeof(string), PropertyName = "" }
            , new PropertyMapping(){ ColumnName = "OrderID", ColumnType = typeof(Guid), PropertyName = "OrderID" }
            , new PropertyMapping(){ ColumnName = "Order", ColumnType = typeof(Guid), PropertyName = "OrderID" }
            , new PropertyMapping(){ ColumnName = "ServiceTypeId", ColumnType = typeof(Guid), PropertyName = "Service.TypeID" }
            , new PropertyMapping(){ ColumnName = "Service", ColumnType = typeof(Guid), PropertyName = "ServiceID" }
            , new PropertyMapping(){ ColumnName = "ServiceDescription", ColumnType = typeof(string), PropertyName = "Service.DescriptionHTML" }
            , new PropertyMapping(){ ColumnName = "ServiceImagePath", ColumnType = typeof(string), PropertyName = "Service.ImagePath" }
            , new PropertyMapping(){ ColumnName = "UninstallationChargeType", ColumnType = typeof(int), PropertyName = "ChargeType" }
            , new PropertyMapping(){ ColumnName = "UnInstallationChargeDisplay", ColumnType = typeof(string), PropertyName = "ChargeTypeDisplayString" }
            , new PropertyMapping(){ ColumnName = "AdditionalUninstallationCharge", ColumnType = typeof(decimal), PropertyName = "AdditionalInstallationCharge" }
            , new PropertyMapping(){ ColumnName = "AdditionalServiceOrderAmount", ColumnType = typeof(int), PropertyName = "OrderAmount" }
            , new PropertyMapping(){ ColumnName = "UnInstallationServiceAmount", ColumnType = typeof(decimal), PropertyName = "" }
            , new PropertyMapping(){ ColumnName = "UnInstallationServiceID", ColumnType = typeof(Guid), PropertyName = "" }
            , new PropertyMapping(){ ColumnName = "UnInstallationServiceName", ColumnType = typeof(string), PropertyName = "" }
            , new PropertyMapping(){ ColumnName = "AmountUnInstallation", ColumnType = typeof(int), PropertyName = "" }
            , new PropertyMapping(){ ColumnName = "UnInstallationServiceArticleID", ColumnType = typeof(string), PropertyName = "" }
            , new PropertyMapping(){ ColumnName = "AdditionalUnInstallationServicePaymentMethod", ColumnType = typeof(int), PropertyName = "" }
            , new PropertyMapping(){ ColumnName = "AdditionalUnInstallationServicePaymentMethodString", ColumnType = typeof(string), PropertyName = "" }
            , new PropertyMapping(){ ColumnName = "AdditionalUnInstallationServicePaymentCycle", ColumnType = typeof(int), PropertyName = "" }
            , new PropertyMapping(){ ColumnName = "AdditionalUnInstallationServicePaymentCycleString", ColumnType = typeof(string), PropertyName = "" }
            , new PropertyMapping(){ ColumnName = "RepairChargeType", ColumnType = typeof(int), PropertyName = "ChargeType" }
            , new PropertyMapping(){ ColumnName = "RepairChargeDisplay", ColumnType = typeof(string), PropertyName = "ChargeTypeDisplayString" }
            , new PropertyMapping(){ ColumnName = "AdditionalRepairCharge", ColumnType = typeof(decimal), PropertyName = "AdditionalInstallationCharge" }
            , new PropertyMapping(){ ColumnName = "RepairServiceAmount", ColumnType = typeof(decimal), PropertyName = "" }
            , new PropertyMapping(){ ColumnName = "RepairServiceID", ColumnType = typeof(Guid), PropertyName = "" }
            , new PropertyMapping(){ ColumnName = "RepairServiceName", ColumnType = typeof(string), PropertyName = "" }
            , new PropertyMapping(){ ColumnName = "AmountRepair", ColumnType = typeof(int), PropertyName = "" }
            , new PropertyMapping(){ ColumnName = "AdditionalRepairService", ColumnType = typeof(Guid), PropertyName = "Service.RepairService.ID" }
            , new PropertyMapping(){ ColumnName = "RepairServiceArticleID", ColumnType = typeof(string), PropertyName = "" }
            , new PropertyMapping(){ ColumnName = "AdditionalRepairServicePaymentMethod", ColumnType = typeof(int), PropertyName = "" }
            , new PropertyMapping(){ ColumnName = "AdditionalRepairServicePaymentMethodString", ColumnType = typeof(string), PropertyName = "" }
            , new PropertyMapping(){ ColumnName = "AdditionalRepairServicePaymentCycle", ColumnType = typeof(int), PropertyName = "" }
            , new PropertyMapping(){ ColumnName = "AdditionalRepairServicePaymentCycleString", ColumnType = typeof(string), PropertyName = "" }
            , new PropertyMapping(){ ColumnName = "RecipientDisplayName", ColumnType = typeof(string), PropertyName = "RecipientName" }
            , new PropertyMapping(){ ColumnName = "AllowIdenticalInstances", ColumnType = typeof(int), PropertyName = "Service.AllowIdenticalInstances" }
            , new PropertyMapping(){ ColumnName = "CreateMultipleBookings", ColumnType = typeof(int), PropertyName = "Service.CreateMultipleBookings" }
            , new PropertyMapping(){ ColumnName = "DeclineReason", ColumnType = typeof(string), PropertyName = "DeclineReason" }
            , new PropertyMapping(){ ColumnName = "ApprovalStatus", ColumnType = typeof(int), PropertyName = "ApprovalStatus" }
            , new PropertyMapping(){ ColumnName = "Comment", ColumnType = typeof(string), PropertyName = "Comment" }
            , new PropertyMapping(){ ColumnName = "OrderType", ColumnType = typeof(int), PropertyName = "OrderType" }
            , new PropertyMapping(){ ColumnName = "ServiceStatus", ColumnType = typeof(int), PropertyName = "ServiceState" }
            , new PropertyMapping(){ ColumnName = "TargetServiceId", ColumnType = typeof(Guid), PropertyName = "TargetServiceId" }
            , new PropertyMapping(){ ColumnName = "Consumer", ColumnType = typeof(Guid), PropertyName = "Recipient" }
            , new PropertyMapping(){ ColumnName = "CostCenter", ColumnType = typeof(Guid), PropertyName = "CostCenter" }
            , new PropertyMapping(){ ColumnName = "ServiceIsMandatory", ColumnType = typeof(int), PropertyName = "" }
            , new PropertyMapping(){ ColumnName = "HasNotProceededApprovalTasks", ColumnType = typeof(int), PropertyName = "" }
            , new PropertyMapping(){ ColumnName = "ParentItem", ColumnType = typeof(Guid), PropertyName = "" }
            , new PropertyMapping(){ ColumnName = "ShowCheckbox", ColumnType = typeof(int), PropertyName = "" }
            , new PropertyMapping(){ ColumnName = "ShowOrderAmountAsTextBox", ColumnType = typeof(int), PropertyName = "" }
            , new PropertyMapping(){ ColumnName = "UsedInTypeSPSArticleTypeGroup", ColumnType = typeof(Guid), PropertyName = "" }
            , new PropertyMapping(){ ColumnName = "UsedInTypeSVCServiceTypeConfigGroup", ColumnType = typeof(Guid), PropertyName = "" }
            , new PropertyMapping(){ ColumnName = "UsedInTypeSVCServiceTypeBundle", ColumnType = typeof(Guid), PropertyName = "" }
            , new PropertyMapping(){ ColumnName = "ServiceCatalogCurrencyId", ColumnType = typeof(Guid), PropertyName = "" }
            , new PropertyMapping(){ ColumnName = "ServiceCatalogCurrencySymbol", ColumnType = typeof(string), PropertyName = "" }
            , new PropertyMapping(){ ColumnName = "AdditionalServiceCatalogCurrencySymbol", ColumnType = typeof(string), PropertyName = "" }
            , new PropertyMapping(){ ColumnName = "AdditionalServiceCatalogCurrencyId", ColumnType = typeof(Guid), PropertyName = "" }
            , new PropertyMapping(){ ColumnName = "AdditionalServiceBookingId", ColumnType = typeof(Guid), PropertyName = "" }
            , new PropertyMapping(){ ColumnName = "AdditionalServiceBookingFragmentId", ColumnType = typeof(Guid), PropertyName = "" }
        };

            return mappings;
        }
        /// <summary>
        /// Builds the full set of columns even when bookings is null, so callers get an empty table
        /// with every column instead of null.
        /// </summary>
        public static DataTable ConvertToDataTable(ServiceBookingInfo[] bookings)
        {
            // Fetched once and passed down through every recursive call, so the columns and each
            // row's values share the same order.
            PropertyMapping[] propertiesMapping = GetPropertiesMapping();
            // get properties once.
            PropertyInfo[] props = typeof(ServiceBookingInfo).GetProperties(BindingFlags.Instance | BindingFlags.Public);

            DataTable dt = new DataTable("OrderServicesList");

            // create columns for the datatable from the property mappings
            foreach (PropertyMapping mapping in propertiesMapping)
            {
                // Adding columns in mapping order makes column i line up with values[i] built
                // later for each booking; a repeated column name would throw here.
                dt.Columns.Add(mapping.ColumnName, mapping.ColumnType);
            }

            // A null array yields a table with columns and no rows.
            if (bookings != null)
            {
                // Fill the datatable.
                FillBookingsDataRow(propertiesMapping, props, bookings, dt);
            }

            return dt;
        }

        /// <summary>
        /// Adds one row per booking, then recurses into that booking's ChildServices with the
        /// booking as parentBooking. A child's rows therefore follow its parent's row directly, and
        /// its own children follow it in turn. On the top-level call parentBooking is null; a null
        /// collection adds nothing.
        /// </summary>
        static private void FillBookingsDataRow(PropertyMapping[] mappings, PropertyInfo[] props, IEnumerable<ServiceBookingInfo> bookings, DataTable table, ServiceBookingInfo parentBooking = null)
        {
            if (bookings == null) return;

            foreach (ServiceBookingInfo ob in bookings)
            {
                // One slot per mapping; any slot not assigned below stays null in the array passed
                // to Rows.Add.
                object[] values = new object[mappings.Count()];

                // iterate over the mapping information to extract property values.
                int propertyIndex = 0;
                // propertyIndex is advanced once at the end of each pass, so it always equals the
                // position of the current mapping and the ordinal of its column.
                foreach (PropertyMapping mapping in mappings)
                {
                    // Finds a public property whose name equals the whole PropertyName or, for a
                    // dotted path, its first segment; for example "Parent.PaymentMethod" matches
                    // the Parent property. The property array is turned into a new List for every
                    // mapping of every booking.
                    PropertyInfo propInfo = props.ToList().Find(
                        delegate(PropertyInfo p)
                        {
                            string[] parts = mapping.PropertyName.Split('.');
                            // An empty PropertyName splits into a single empty part, so
                            // parts.Length is 1 and no property name can equal it; such mappings
                            // get no reflected value.
                            return p.Name == mapping.PropertyName || (parts.Length > 1 && p.Name == parts[0]);
                        });
                    if (propInfo != null)
                    {
                        // GetPropertyValue receives the full PropertyName, dotted path included;
                        // propInfo only decides whether a read is attempted at all.
                        values[propertyIndex] = ob.GetPropertyValue(mapping.PropertyName);
                    }

                    // ParentItem has no property path, so a booking without a ParentBookingId
                    // keeps null here. The value comes from the booking's own ParentBookingId, not
                    // from the parentBooking argument.
                    if (StringsEqual(mapping.ColumnName, "ParentItem"))
                    {
                        // the ParentItem maybe a different property if the row is an expanded ChildService.
                        if (ob.ParentBookingId != Guid.Empty)
                            values[propertyIndex] = ob.ParentBookingId;
                    }

                    // Each of the three UsedInType columns is filled only when the service type
                    // equals its matching constant, and then holds the service's ObjectID; for any
                    // other type it stays null. Because && short-circuits, Service is read only
                    // for these three column names.
                    if ((StringsEqual(mapping.ColumnName, "UsedInTypeSPSArticleTypeGroup") && ob.Service.TypeID == PortalConsts.ServiceSetTypeID) // ArticleSet
                        || (StringsEqual(mapping.ColumnName, "UsedInTypeSVCServiceTypeConfigGroup") && ob.Service.TypeID == PortalConsts.ConfigurationGroupTypeID)// ConfigurationGroup
                        || (StringsEqual(mapping.ColumnName, "UsedInTypeSVCServiceTypeBundle") && ob.Service.TypeID == PortalConsts.ServiceBundleTypeID))// Bundle
                    {
                        // set the elementId to the serviceobjectId, to use the behaviors.
                        values[propertyIndex] = ob.Service.ObjectID;
                    }

                    // The currency is looked up anew for each of these columns, so one booking
                    // causes two lookups for its own currency.
                    if (StringsEqual(mapping.ColumnName, "ServiceCatalogCurrencySymbol"))
                    {
                        values[propertyIndex] = GetServiceCatalogSymbol(ob);
                    }

                    if (StringsEqual(mapping.ColumnName, "ServiceCatalogCurrencyId"))
                    {
                        values[propertyIndex] = GetServiceCatalogCurrencyId(ob);
                    }

                    // These two columns describe the first child flagged
                    // AdditionalInstallationService. They hold an empty string and Guid.Empty when
                    // there is no such child or its CurrencyCode is empty.
                    if (StringsEqual(mapping.ColumnName, "AdditionalServiceCatalogCurrencySymbol"))
                    {
                        values[propertyIndex] = GetAdditionalServiceCatalogSymbol(ob);
                    }

                    if (StringsEqual(mapping.ColumnName, "AdditionalServiceCatalogCurrencyId"))
                    {
                        values[propertyIndex] = GetAdditionalServiceCatalogCurrencyId(ob);
                    }

                    // When IsMandatory is true the inner !ob.Service.IsMandatory is false. So the
                    // result is 1 only with pending approval tasks and one of three cases: no
                    // ParentBookingId, a service that is not mandatory, or a mandatory service
                    // with a known parentBooking that has no pending tasks. Example: a mandatory
                    // child whose parent still has pending tasks gets 0, the same child under a
                    // parent with none pending gets 1, and a non-mandatory child with pending
                    // tasks gets 1.
                    int showCheckbox = ob.HasNotProceededApprovalTasks && (ob.ParentBookingId == Guid.Empty || !(ob.Service.IsMandatory && (parentBooking == null || !ob.Service.IsMandatory || parentBooking.HasNotProceededApprovalTasks))) ? 1 : 0;
                    // showCheckbox is evaluated on every pass but only stored when the current
                    // column is ShowCheckbox.
                    if (StringsEqual(mapping.ColumnName, "ShowCheckbox"))
                    {
                        values[propertyIndex] = showCheckbox;
                    }

                    // Only a top-level booking (empty ParentBookingId) with pending approval tasks
                    // and a service that is not combined gets 1; every row with a ParentBookingId
                    // gets 0.
                    if (StringsEqual(mapping.ColumnName, "ShowOrderAmountAsTextBox"))
                    {
                        values[propertyIndex] = (ob.HasNotProceededApprovalTasks && ob.ParentBookingId == Guid.Empty && !ob.Service.IsCombinedService) ? 1 : 0;
                    }

                    // Found again on every pass; stays null when ChildServices is null or no child
                    // has AdditionalInstallationService set.
                    ServiceBookingInfo additionalServiceBooking = null;
                    if (ob != null && ob.ChildServices != null)
                    {
                        // Find returns only the first matching child, so when several children are
                        // flagged, later ones never reach the parent's additional columns.
                        additionalServiceBooking = ob.ChildServices.ToList().Find(b => b.AdditionalInstallationService);
                    }

                    // These flags are stored as 1 or 0 because their columns are typed int.
                    if (StringsEqual(mapping.ColumnName, "ServiceIsMandatory"))
                    {
                        values[propertyIndex] = ob.Service.IsMandatory ? 1 : 0;
                    }

                    if (StringsEqual(mapping.ColumnName, "HasNotProceededApprovalTasks"))
                    {
                        values[propertyIndex] = ob.HasNotProceededApprovalTasks ? 1 : 0;
                    }

                    // Runs on every pass but writes values[propertyIndex] only when the column is
                    // one of the additional-service columns and a flagged child was found;
                    // otherwise the slot is left as set above.
                    FillAdditionalServiceInfo(additionalServiceBooking, mapping, values, propertyIndex);

                    propertyIndex++;
                }
                // Rows.Add assigns array entries to columns by position, which is why values
                // follows mapping order; the row is added before recursing so the parent precedes
                // its children.
                table.Rows.Add(values);
                if (ob.ChildServices != null)
                {
                    // A flagged additional child was already copied into the parent's columns and
                    // is still added here as a row of its own, with ob as its parentBooking for
                    // the ShowCheckbox rule.
                    FillBookingsDataRow(mappings, props, ob.ChildServices, table, ob);
                }
            }
        }

        /// <summary>
        /// Copies one value of the additional service booking into the current slot when the column
        /// is an additional-service column. The installation, uninstallation and repair variants of
        /// a column all receive the same value, because only the first child with
        /// AdditionalInstallationService is passed in. With a null booking nothing is written and
        /// the slot keeps whatever FillBookingsDataRow put there.
        /// </summary>
        private static void FillAdditionalServiceInfo(ServiceBookingInfo additionalServiceBooking, PropertyMapping mapping, object[] values, int propertyIndex)
        {
            // The child's ObjectID and FragmentID, the same properties that fill ItemID and ID on
            // an ordinary row.
            if (StringsEqual(mapping.ColumnName, "AdditionalServiceBookingId"))
            {
                if (additionalServiceBooking != null)
                {
                    values[propertyIndex] = additionalServiceBooking.ObjectID;
                }
            }

            if (StringsEqual(mapping.ColumnName, "AdditionalServiceBookingFragmentId"))
            {
                if (additionalServiceBooking != null)
                {
                    values[propertyIndex] = additionalServiceBooking.FragmentID;
                }
            }

            // Each check tests the installation, uninstallation and repair name of a column and
            // writes the same child value to whichever one is being filled.
            if (StringsEqual(mapping.ColumnName, "InstallationServiceID") || StringsEqual(mapping.ColumnName, "UnInstallationServiceID") || StringsEqual(mapping.ColumnName, "RepairServiceID"))
            {
                if (additionalServiceBooking != null)
                {
                    values[propertyIndex] = additionalServiceBooking.Service.ID;
                }
            }

            if (StringsEqual(mapping.ColumnName, "AdditionalInstallationServiceName") || StringsEqual(mapping.ColumnName, "UnInstallationServiceName") || StringsEqual(mapping.ColumnName, "RepairServiceName"))
            {
                if (additionalServiceBooking != null)
                {
                    values[propertyIndex] = additionalServiceBooking.ServiceName;
                }
            }

            // The Amount columns take the child's int OrderAmount, while the ServiceAmount columns
            // take its decimal Price.
            if (StringsEqual(mapping.ColumnName, "AmountInstallation") || StringsEqual(mapping.ColumnName, "AmountUnInstallation") || StringsEqual(mapping.ColumnName, "AmountRepair"))
            {
                if (additionalServiceBooking != null)
                {
                    values[propertyIndex] = additionalServiceBooking.OrderAmount;
                }
            }

            if (StringsEqual(mapping.ColumnName, "InstallationServiceAmount") || StringsEqual(mapping.ColumnName, "UnInstallationServiceAmount") || StringsEqual(mapping.ColumnName, "RepairServiceAmount"))
            {
                if (additionalServiceBooking != null)
                {
                    values[propertyIndex] = additionalServiceBooking.Price;
                }
            }

            // The article id comes from the child's Service.ServiceID, whereas the parent's
            // ServiceArticleID column is read from ServiceIDString.
            if (StringsEqual(mapping.ColumnName, "InstallationServiceArticleID") || StringsEqual(mapping.ColumnName, "UnInstallationServiceArticleID") || StringsEqual(mapping.ColumnName, "RepairServiceArticleID"))
            {
                if (additionalServiceBooking != null)
                {
                    values[propertyIndex] = additionalServiceBooking.Service.ServiceID;
                }
            }

            // Payment method and cycle are stored both as raw values and as display strings,
            // matching the parent's PaymentMethod, PaymentMethodDisplay, PaymentCycle and
            // PaymentCycleDisplay columns.
            if (StringsEqual(mapping.ColumnName, "AdditionalInstallationServicePaymentMethod") || StringsEqual(mapping.ColumnName, "AdditionalUnInstallationServicePaymentMethod") ||
                StringsEqual(mapping.ColumnName, "AdditionalRepairServicePaymentMethod"))
            {
                if (additionalServiceBooking != null)
                {
                    values[propertyIndex] = additionalServiceBooking.PaymentMethod;
                }
            }

            if (StringsEqual(mapping.ColumnName, "AdditionalInstallationServicePaymentMethodString") || StringsEqual(mapping.ColumnName, "AdditionalUnInstallationServicePaymentMethodString") ||
                StringsEqual(mapping.ColumnName, "AdditionalRepairServicePaymentMethodString"))
            {
                if (additionalServiceBooking != null)
                {
                    values[propertyIndex] = additionalServiceBooking.PaymentMethodDisplayString;
                }
            }

            if (StringsEqual(mapping.ColumnName, "AdditionalInstallationServicePaymentCycle") || StringsEqual(mapping.ColumnName, "AdditionalUnInstallationServicePaymentCycle") ||
                StringsEqual(mapping.ColumnName, "AdditionalRepairServicePaymentCycle"))
            {
                if (additionalServiceBooking != null)
                {
                    values[propertyIndex] = additionalServiceBooking.PaymentCycle;
                }
            }

            if (StringsEqual(mapping.ColumnName, "AdditionalInstallationServicePaymentCycleString") || StringsEqual(mapping.ColumnName, "AdditionalUnInstallationServicePaymentCycleString") ||
                StringsEqual(mapping.ColumnName, "AdditionalRepairServicePaymentCycleString"))
            {
                if (additionalServiceBooking != null)
                {
                    values[propertyIndex] = additionalServiceBooking.PaymentCycleDisplayString;
                }
            }
        }

        /// <summary>
        /// Ordinal and case-insensitive, so column names match regardless of letter case and
        /// without culture rules.
        /// </summary>
        private static bool StringsEqual(string str1, string str2)
        {
            return string.Compare(str1, str2, StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// Looks up the currency by the booking's CurrencyCode, passing false as the helper's
        /// second argument; unlike the additional lookup, the code is not checked for being empty
        /// first.
        /// </summary>
        private static Currency GetServiceCatalogCurrency(ServiceBookingInfo booking)
        {
            return CurrencyHelper.GetActiveCurrencyByCode(booking.CurrencyCode, false);
        }
        /// <summary>
        /// An empty string when no currency is found.
        /// </summary>
        private static string GetServiceCatalogSymbol(ServiceBookingInfo booking)
        {
            Currency currency = GetServiceCatalogCurrency(booking);
            return currency != null ? currency.CurrencySymbol : string.Empty;
        }
        /// <summary>
        /// Guid.Empty when no currency is found, so the Guid column always receives a value.
        /// </summary>
        private static Guid GetServiceCatalogCurrencyId(ServiceBookingInfo booking)
        {
            Currency currency = GetServiceCatalogCurrency(booking);
            return currency != null ? currency.ID : Guid.Empty;
        }

        /// <summary>
        /// Uses the same first-flagged-child rule as FillBookingsDataRow, so the currency columns
        /// and the other additional columns describe the same child.
        /// </summary>
        private static Currency GetAdditionalServiceCatalogCurrency(ServiceBookingInfo booking)
        {
            Currency additionaServiceCatalogCurrency = null;
            // Returns null for a null booking, no children, no flagged child, or a flagged child
            // whose CurrencyCode is null or empty.
            if (booking != null && booking.ChildServices != null)
            {
                ServiceBookingInfo additionalServiceBooking = booking.ChildServices.ToList().Find(b => b.AdditionalInstallationService);
                if (additionalServiceBooking != null && !String.IsNullOrEmpty(additionalServiceBooking.CurrencyCode))
                {
                    additionaServiceCatalogCurrency = CurrencyHelper.GetActiveCurrencyByCode(additionalServiceBooking.CurrencyCode, false);
                }
            }
            return additionaServiceCatalogCurrency;
        }

        /// <summary>
        /// An empty string when GetAdditionalServiceCatalogCurrency returns null.
        /// </summary>
        private static string GetAdditionalServiceCatalogSymbol(ServiceBookingInfo booking)
        {
            Currency currency = GetAdditionalServiceCatalogCurrency(booking);
            return currency != null ? currency.CurrencySymbol : string.Empty;
        }
        /// <summary>
        /// Guid.Empty when GetAdditionalServiceCatalogCurrency returns null.
        /// </summary>
        private static Guid GetAdditionalServiceCatalogCurrencyId(ServiceBookingInfo booking)
        {
            Currency currency = GetAdditionalServiceCatalogCurrency(booking);
            return currency != null ? currency.ID : Guid.Empty;
        }
    }
}
