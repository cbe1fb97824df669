using System;
using System.Data;
using System.Linq;
using Valnonex.Common.Html;
using Valnonex.Hosting.Contracts;
using Valnonex.ServiceRepository.Contracts.Components.Monitoring;
using Valnonex.Contracts.ServiceManagement.DataContracts;
using talnerex.ServiceManager.Common.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.DataReader;
using talnerex.SPS.Security;
using talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.ServiceManager.Common
{
    /// <summary>
    /// Helpers of the ticket business objects: ownership, responsibility, templates and the
    /// change management process of a ticket.
    /// </summary>
    public static class ActivityHelper
    {
        private const string _templateClassName = "SPSActivityTemplateClassBase";
        private const string _changeTemplateClassName = "SVMChangeTemplateClassBase";
        private const string _quickCallClassName = "SPSQuickCallClassBase";

        /// <summary>
        /// A user is responsible when he is the ticket's recipient, or when he is the interactive
        /// user and holds the ticket's responsible role.
        /// </summary>
        public static bool IsUserResponsible(Guid userId, ISPSObject spsObject)
        {
            DataRow row = spsObject[SVMConst.CLASS_SPSActivityClassBase];
            if (userId != Guid.Empty && Valnonex.Common.ConvertHelper.ParseGuid(row[SVMConst.PROP_Recipient], Guid.Empty) == userId)
                return true;

            Guid role = Valnonex.Common.ConvertHelper.ParseGuid(row[SVMConst.PROP_RecipientRole], Guid.Empty);
            SpsPrincipal principal = SpsPrincipal.Current.InteractivePrincipal;
            return role != Guid.Empty && principal.Identity.UserFragmentID == userId && principal.IsInRole(role.ToString());
        }

        /// <summary>
        /// Sets the ownership (cost center, location, organizational unit) of the object; an empty
        /// value leaves that part as it is.
        /// </summary>
        public static void SetOwnership(ISPSObject spsObject, Guid costCenter, Guid location, Guid ou)
        {
            DataRow row = spsObject[SVMConst.CLASS_SPSCommonClassBase];
            if (costCenter != Guid.Empty)
                row[SVMConst.PROP_CostCenter] = costCenter;
            if (location != Guid.Empty)
                row[SVMConst.PROP_Location] = location;
            if (ou != Guid.Empty)
                row[SVMConst.PROP_OU] = ou;
        }

        /// <summary>
        /// The object gets the ownership of the given user; an unknown user changes nothing.
        /// </summary>
        public static void SetOwnership(ISPSObject spsObject, Guid userId)
        {
            if (userId == Guid.Empty)
                return;
            DataTable user = FragmentRequestBase.SimpleLoad(SVMConst.UserClassId,
                "T(SPSCommonClassBase).CostCenter AS CostCenter, T(SPSCommonClassBase).Location AS Location, T(SPSCommonClassBase).OU AS OU",
                $"ID = '{userId}'");
            if (user.Rows.Count == 0)
                return;
            DataRow row = user.Rows[0];
            SetOwnership(spsObject, row.Field<Guid?>("CostCenter").GetValueOrDefault(), row.Field<Guid?>("Location").GetValueOrDefault(), row.Field<Guid?>("OU").GetValueOrDefault());
        }

        /// <summary>
        /// Whether a new ticket of the type inherits the ownership of its initiator (setting per
        /// tasks and per the other ticket types) rather than that of its creator.
        /// </summary>
        public static bool IsTicketOwnershipInherited(Guid typeId)
        {
            var configuration = GlobalConfigurationProvider.Instance.ServiceDeskConfiguration;
            return typeId == SVMConst.TaskTypeId ? configuration.InheritTaskOwnershipFromInitiator : configuration.InheritTicketOwnershipFromInitiator;
        }

        /// <summary>
        /// Gives the template linked to the ticket (quick call of an incident or service request,
        /// template of a change or task) and where its responsible role is read. Without a linked
        /// template the arguments stay as they are.
        /// </summary>
        public static void GetTemplateInfo(ISPSObject spsObject, ref Guid templateId, ref string templateClass, ref string roleProperty)
        {
            DataTable incident = spsObject.ObjectDataSet.Tables["SPSActivityClassIncident"];
            DataTable change = spsObject.ObjectDataSet.Tables["SVMActivityClassChange"];
            DataTable activity = spsObject.ObjectDataSet.Tables[SVMConst.CLASS_SPSActivityClassBase];

            if (incident != null && incident.Rows.Count > 0 && incident.Columns.Contains("QuickCall") && incident.Rows[0]["QuickCall"] is Guid quickCall)
            {
                templateId = quickCall;
                templateClass = _quickCallClassName;
                roleProperty = $"T({_templateClassName}).RecipientRole";
            }
            else if (change != null && change.Rows.Count > 0 && change.Columns.Contains("ChangeTemplate") && change.Rows[0]["ChangeTemplate"] is Guid changeTemplate)
            {
                templateId = changeTemplate;
                templateClass = _changeTemplateClassName;
                roleProperty = $"T({_templateClassName}).RecipientRole";
            }
            else if (activity != null && activity.Rows.Count > 0 && activity.Columns.Contains("TaskTemplate") && activity.Rows[0]["TaskTemplate"] is Guid taskTemplate)
            {
                templateId = taskTemplate;
                templateClass = _templateClassName;
                roleProperty = "RecipientRole";
            }
        }

        /// <summary>
        /// The newest active root process started for the change, or null.
        /// </summary>
        public static ProcessBasicInfo FindTicketActiveChangeManagermentProcess(Guid changeId)
        {
            var tracking = ContainerFactory.Resolver.Get<IProcessTrackingManager>();
            return tracking.FindProcesses(new ProcessTrackingSearchCreteria
            {
                RelatedObjectId = changeId,
                States = new[] { ProcessTrackingState.Active },
                OnlyRootProcess = true,
                OnlyLatest = true
            })?.FirstOrDefault();
        }

        public static void UpdateChangeByTemplate(SPSObject objChange, Guid changeTemplateId) =>
            UpdateChangeByTemplate(objChange, changeTemplateId, Guid.Empty);

        /// <summary>
        /// Copies the values of the change template into the change. When the template is
        /// switched (other than the old one), the template's values replace the change's; when the
        /// same template is applied again, they only fill empty fields. Null template values
        /// are never copied. An empty template id changes nothing.
        /// </summary>
        public static void UpdateChangeByTemplate(SPSObject objChange, Guid changeTemplateId, Guid oldChangeTemplateId)
        {
            if (changeTemplateId == Guid.Empty)
                return;

            // template column, target class, target column
            string[][] map =
            {
                new[] { $"T({_templateClassName}).Category", SVMConst.CLASS_SPSActivityClassBase, SVMConst.PROP_Category },
                new[] { $"T({_templateClassName}).RecipientRole", SVMConst.CLASS_SPSActivityClassBase, SVMConst.PROP_RecipientRole },
                new[] { $"T({_templateClassName}).SLA", SVMConst.CLASS_SPSActivityClassBase, SVMConst.PROP_SLA },
                new[] { $"T({_templateClassName}).Priority", SVMConst.CLASS_SPSActivityClassBase, SVMConst.PROP_Priority },
                new[] { $"T({_templateClassName}).Summary", SVMConst.CLASS_SPSActivityClassBase, SVMConst.PROP_Subject },
                new[] { $"T({_templateClassName}).DescriptionHTML", SVMConst.CLASS_SPSActivityClassBase, SVMConst.PROP_DescriptionHTML },
                new[] { "Impact", SVMConst.CLASS_SPSActivityClassBase, SVMConst.PROP_Impact },
                new[] { "Urgency", SVMConst.CLASS_SPSActivityClassBase, SVMConst.PROP_Urgency },
                new[] { "TypeOfChange", "SVMActivityClassChange", "ChangeType" },
                new[] { "ChangeClassification", "SVMActivityClassChange", "ChangeClassification" },
                new[] { "KnownRisksHTML", "SVMActivityClassChange", "KnownRisksHTML" },
                new[] { "CounteractionsHTML", "SVMActivityClassChange", "CounteractionsHTML" },
                new[] { "RollbackStrategyHTML", "SVMActivityClassChange", "RollbackStrategyHTML" },
                new[] { "CostEstimationHTML", "SVMActivityClassChange", "CostEstimationHTML" },
                new[] { "RequiredRessourcesHTML", "SVMActivityClassChange", "RequiredRessourcesHTML" },
                new[] { "TimelineHTML", "SVMActivityClassChange", "TimelineHTML" }
            };

            string columns = string.Join(", ", map.Select((m, i) => $"{m[0]} AS C{i}"));
            ClassReaderResult template = ClassReader.GetValues(_changeTemplateClassName, changeTemplateId, columns);
            bool switched = changeTemplateId != oldChangeTemplateId;

            for (int i = 0; i < map.Length; i++)
            {
                object value = template[$"C{i}"];
                if (value == null || value is DBNull)
                    continue;
                DataTable table = objChange.ObjectDataSet.Tables[map[i][1]];
                if (table == null || table.Rows.Count == 0 || !table.Columns.Contains(map[i][2]))
                    continue;
                DataRow row = table.Rows[0];
                if (!switched && !(row[map[i][2]] is DBNull))
                    continue;

                row[map[i][2]] = value;
                // HTML text columns keep their plain text twin in step.
                string column = map[i][2];
                if (column.EndsWith("HTML", StringComparison.OrdinalIgnoreCase))
                {
                    string plainColumn = column.Substring(0, column.Length - 4);
                    if (table.Columns.Contains(plainColumn))
                        row[plainColumn] = HtmlConverter.ConvertHtmlToPlainText(value as string);
                }
            }
        }

        /// <summary>
        /// Condition on SPSQuickCallClassBase: the quick calls whose audience holds the user
        /// (unrestricted ones, those authorized for him directly, for his org unit, location or cost
        /// center, or for a role he is member of). No user gives every quick call.
        /// </summary>
        public static string GetUserQuickCallsAudienceWhereExpression(Guid userId)
        {
            if (userId == Guid.Empty)
                return "1 = 1";
            return "(" + string.Join(" OR ", new[]
            {
                "IsUnrestricted = 1",
                $"AuthorizedUsers.ID = '{userId}'",
                $"AuthorizedOrgUnits.ID IN SubQuery(SPSUserClassBase AS U, U.T(SPSCommonClassBase).OU, U.ID = '{userId}')",
                $"AuthorizedLocations.ID IN SubQuery(SPSUserClassBase AS U, U.T(SPSCommonClassBase).Location, U.ID = '{userId}')",
                $"AuthorizedCostCenters.ID IN SubQuery(SPSUserClassBase AS U, U.T(SPSCommonClassBase).CostCenter, U.ID = '{userId}')",
                $"AuthorizedRoles.ID IN SubQuery(SPSUserClassBase AS U, U.MemberOf, U.ID = '{userId}')"
            }) + ")";
        }

        private const string _templateColumns = "Name, Summary, Category, Priority, DescriptionHTML, SolutionHTML, RecipientRole, Recipient";

        /// <summary>
        /// The task template (fragment of the activity template class), or null.
        /// </summary>
        public static TaskTemplateData GetTaskTemplate(Guid templateId)
        {
            DataRow row = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName(_templateClassName),
                _templateColumns + ", TaskType", $"ID = '{templateId}'").Rows.Cast<DataRow>().FirstOrDefault();
            if (row == null)
                return null;
            var result = new TaskTemplateData { TaskType = row.Field<int?>("TaskType") ?? 0 };
            FillTemplate(result, row);
            return result;
        }

        /// <summary>
        /// The change template (fragment of the change template class), or null.
        /// </summary>
        public static ChangeTemplateData GetChangeTemplate(Guid templateId)
        {
            DataRow row = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName(_templateClassName),
                _templateColumns + $@", T({_changeTemplateClassName}).Impact AS Impact, T({_changeTemplateClassName}).Urgency AS Urgency,
                T({_changeTemplateClassName}).TypeOfChange AS TypeOfChange, T({_changeTemplateClassName}).ChangeClassification AS ChangeClassification,
                T({_changeTemplateClassName}).SLA AS SLA, T({_changeTemplateClassName}).KnownRisksHTML AS KnownRisksHtml,
                T({_changeTemplateClassName}).CounteractionsHTML AS CounteractionsHtml, T({_changeTemplateClassName}).RollbackStrategyHTML AS RollbackStrategyHtml,
                T({_changeTemplateClassName}).CostEstimationHTML AS CostEstimationHtml, T({_changeTemplateClassName}).RequiredRessourcesHTML AS RequiredRessourcesHtml,
                T({_changeTemplateClassName}).TimelineHTML AS TimelineHtml",
                $"T({_changeTemplateClassName}).ID = '{templateId}'").Rows.Cast<DataRow>().FirstOrDefault();
            if (row == null)
                return null;
            var result = new ChangeTemplateData
            {
                Impact = row.Field<int?>("Impact") ?? 0,
                Urgency = row.Field<int?>("Urgency") ?? 0,
                TypeOfChange = row.Field<int?>("TypeOfChange") ?? 0,
                ChangeClassification = row.Field<int?>("ChangeClassification") ?? 0,
                SLA = row.Field<Guid?>("SLA") ?? Guid.Empty,
                KnownRisksHtml = row["KnownRisksHtml"] as string,
                CounteractionsHtml = row["CounteractionsHtml"] as string,
                RollbackStrategyHtml = row["RollbackStrategyHtml"] as string,
                CostEstimationHtml = row["CostEstimationHtml"] as string,
                RequiredRessourcesHtml = row["RequiredRessourcesHtml"] as string,
                TimelineHtml = row["TimelineHtml"] as string
            };
            FillTemplate(result, row);
            return result;
        }

        private static void FillTemplate(ActivityTemplateData template, DataRow row)
        {
            template.Name = row["Name"] as string;
            template.Summary = row["Summary"] as string;
            template.Category = row.Field<Guid?>("Category") ?? Guid.Empty;
            template.Priority = row.Field<int?>("Priority") ?? -1;
            template.DescriptionHTML = row["DescriptionHTML"] as string;
            template.SolutionHTML = row["SolutionHTML"] as string;
            template.RecipientRoleID = row.Field<Guid?>("RecipientRole") ?? Guid.Empty;
            template.RecipientID = row.Field<Guid?>("Recipient") ?? Guid.Empty;
        }

        /// <summary>
        /// Organisational data and contact of a user (ids and display strings); null for an
        /// unknown user. Accounts and asset are left to the caller.
        /// </summary>
        public static UserDetails GetUserDetails(Guid userId)
        {
            string ouDisplay = SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSOrgUnitClassBase", "DisplayExpression") ?? "Name";
            string locationDisplay = SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSLocationClassBase", "DisplayExpression") ?? "Name";
            string costCenterDisplay = SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSCostCenterClassBase", "DisplayExpression") ?? "Name";
            DataRow row = FragmentRequestBase.SimpleLoad(SVMConst.UserClassId,
                $@"T(SPSCommonClassBase).OU AS OrgUnitId, T(SPSCommonClassBase).OU[{ouDisplay}] AS OrgUnit,
                T(SPSCommonClassBase).Location AS LocationId, T(SPSCommonClassBase).Location[{locationDisplay}] AS Location,
                T(SPSCommonClassBase).CostCenter AS CostCenterId, T(SPSCommonClassBase).CostCenter[{costCenterDisplay}] AS CostCenter,
                MailAddress AS Email, Phone AS Phone",
                $"ID = '{userId}'").Rows.Cast<DataRow>().FirstOrDefault();
            if (row == null)
                return null;
            return new UserDetails
            {
                OrgUnitId = row.Field<Guid?>("OrgUnitId"),
                OrgUnit = row["OrgUnit"] as string,
                LocationId = row.Field<Guid?>("LocationId"),
                Location = row["Location"] as string,
                CostCenterId = row.Field<Guid?>("CostCenterId"),
                CostCenter = row["CostCenter"] as string,
                Email = row["Email"] as string,
                Phone = row["Phone"] as string
            };
        }

        /// <summary>
        /// The computer of the user: the one computer assigned to him or to one of his accounts,
        /// leaving out computers in the excluded states; null when there is none or several.
        /// </summary>
        public static AssetReference GetUserDefaultComputer(Guid userId)
        {
            string excluded = GlobalConfigurationProvider.Instance.ServiceDeskConfiguration.ExcludeComputersWhereStatusIn;
            string statusCheck = string.IsNullOrEmpty(excluded) ? "1 = 1" : $"T(SPSCommonClassBase).State not in ({excluded})";
            DataTable computers = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSComputerClassBase"),
                "T(SPSAssetClassBase).ID AS AssetID",
                $"(T(SPSAssetClassBase).AssignedUser.ID = '{userId}' OR AssignedAccounts.Owner.ID = '{userId}') AND ({statusCheck}) AND UsedInTypeSPSComputerType IS NOT NULL");
            return computers.Rows.Count == 1 ? new AssetReference { Id = computers.Rows[0].Field<Guid>("AssetID") } : null;
        }
    }

    /// <summary>
    /// An asset found for a user.
    /// </summary>
    public class AssetReference
    {
        public Guid Id { get; set; }
    }

    /// <summary>
    /// Values of an activity template (SPSActivityTemplateClassBase), HTML texts as stored.
    /// </summary>
    public class ActivityTemplateData
    {
        public string Name { get; set; }
        public string Summary { get; set; }
        public Guid Category { get; set; }
        public int Priority { get; set; }
        public string DescriptionHTML { get; set; }
        public string SolutionHTML { get; set; }
        public Guid RecipientRoleID { get; set; }
        public Guid RecipientID { get; set; }
    }

    public class TaskTemplateData : ActivityTemplateData
    {
        public int TaskType { get; set; }
    }

    public class ChangeTemplateData : ActivityTemplateData
    {
        public int Impact { get; set; }
        public int Urgency { get; set; }
        public int TypeOfChange { get; set; }
        public int ChangeClassification { get; set; }
        public Guid SLA { get; set; }
        public string KnownRisksHtml { get; set; }
        public string CounteractionsHtml { get; set; }
        public string RollbackStrategyHtml { get; set; }
        public string CostEstimationHtml { get; set; }
        public string RequiredRessourcesHtml { get; set; }
        public string TimelineHtml { get; set; }
    }
}
