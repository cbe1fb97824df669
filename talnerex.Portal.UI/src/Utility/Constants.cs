using System;
using talnerex.SPS.DataLayer;

namespace talnerex.Portal.UI.Utility
{
    /// <summary>
    /// Represents a container class for shared constants.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Hold the 'Self Service' workspace id.
        /// </summary>
        public static Guid SelfServiceWorkspaceID = new Guid("{388e21B7-f827-42b5-9938-d2290ad659A8}");

        /// <summary>
        /// Hold the 'Self Service' workspace name,
        /// which is the default name if localization key was not set.
        /// </summary>
        public static String SelfServiceWorkspaceName = "Self Service";

        /// <summary>
        /// Hold the ID for the quick start tab.
        /// </summary>
        public static readonly Guid TypeIdQuickStart = SPSDataEngineSchemaReader.TypeGetIDFromName("SPSContentTypeQuickStartTab");

        /// <summary>
        /// Hold the ID for the content tab.
        /// </summary>
        public static readonly Guid TypeIdStaticContent = SPSDataEngineSchemaReader.TypeGetIDFromName("SPSContentTypeStaticContentTab");

        /// <summary>
        /// Identifier for the order management in the personal workspace.
        /// </summary>
        public static Guid TabulatorID_Workplace_Orders = new Guid("{FDED703B-13CC-4A21-A588-7056CF04A5D2}");

        /// <summary>
        /// Identifier for the hardware management in the personal workspace.
        /// </summary>
        public static Guid TabulatorID_Workplace_Hardware = new Guid("3363894b-1355-4002-aa34-4c400edd115c");

        /// <summary>
        /// Hold the identifier for the catalog tabulator.
        /// </summary>
        public static Guid TabulatorId_Catalog = new Guid("{25F4FC46-B595-4875-B73C-13932F193529}");

        /// <summary>
        /// Hold the identifier for the workplace tabulator.
        /// </summary>
        public static Guid TabulatorId_Workplace = new Guid("{453D68FB-A158-4623-810F-0EC682B2EE38}");

        /// <summary>
        /// Hold the identifier for the Decision tab page.
        /// </summary>
        public static Guid TabulatorId_Homepage_Decide = new Guid("{2424BBDC-4C98-4B27-8BDE-91ACFA21BD4D}");
        
        /// <summary>
        /// Hold the identifier for the start tab page.
        /// </summary>
        public static Guid TabulatorId_Homepage = new Guid("55003437-cdfd-4797-a7d3-4646b4dba325");

        /// <summary>
        /// Hold the identifier for the support tabulator.
        /// </summary>
        public static Guid TabulatorId_Support = new Guid("{38210014-CDBA-47D2-B41B-36591DEE5A7B}");

        /// <summary>
        /// Identify page for 'Incidents'.
        /// </summary>
        public static Guid TabulatorId_Support_Incidents = new Guid("{a5d1fb3e-c698-417c-a0d2-f6bfbc6a1b4a}");

        /// <summary>
        /// Identify page for 'Changes'.
        /// </summary>
        public static Guid TabulatorId_Support_Changes = new Guid("D1440DCE-6F2F-E011-3ABB-6CF049029195");

        /// <summary>
        /// Identify page for 'KnowledgeBase'.
        /// </summary>
        public static Guid TabulatorId_Support_KnowledgeBase = new Guid("0c12c37a-1bff-4c75-acd9-b090ac76b7d4");

        /// <summary>
        /// Identify page for 'Announcements'.
        /// </summary>
        public static Guid TabulatorId_Support_Announcements = new Guid("1160a98a-eee5-459e-aa7c-d462e2c18c9e");

        /// <summary>
        /// Identify page for 'Services & Subscriptions'.
        /// </summary>
        public static Guid TabulatorId_Workplace_Services = new Guid("50d1415a-659d-4272-a539-1f6d6aaa1518");

        /// <summary>
        /// Hold the identifier for the incidents tabulator.
        /// </summary>
        public static Guid TabulatorId_Incidents = new Guid("a5d1fb3e-c698-417c-a0d2-f6bfbc6a1b4a");

        /// <summary>
        /// Hold the identifier for the management area tabulator.
        /// </summary>
        public static Guid TabulatorId_ManagementArea = new Guid("01aec2b1-26cd-4310-b273-0150bb0495c7");

        /// <summary>
        /// Hold the identifier for the overview page of the orders tab.
        /// </summary>
        public static Guid TabulatorId_OrdersOverview = new Guid("552ef3c7-6b54-4b2b-96d1-a15bf0d422e4");


        /// <summary>
        /// Hold the identifier for the overview page of the services tab.
        /// </summary>
        public static Guid TabulatorId_ServicesOverview = new Guid("39f10ad7-280f-4bbf-bf89-ba5dccfcca4d");


        /// <summary>
        /// Hold the identifier for the overview page of the change calendar tab.
        /// </summary>
        public static Guid TabulatorId_ManagementArea_ChangeOverview = new Guid("6F5B4D4B-1233-E211-1B8F-8C89A56499CA");

        /// <summary>
        /// Hold the identifier for the personal workspace tabulator. (Personal Data, similiar to AM)
        /// </summary>
        public static Guid TabulatorId_PersonalData = new Guid("61a2d5c4-62e4-4036-952c-2ba91b74b982");

        public static Guid TabulatorId_Reports = new Guid("ff6a96ab-a342-4a73-a94a-890e39227772");

        public static Guid TabulatorId_QuickStart_MyActivity = new Guid("6684e407-2518-41fe-bbba-a93d789fc940");

        public static Guid TabulatorId_Decide_ServiceApprovals = new Guid("156c5447-3632-e211-1b8f-8c89a56499ca");

        public static Guid TabulatorId_Decide_ChangeApprovals = new Guid("9e69f16d-3632-e211-1b8f-8c89a56499ca");

        public static Guid Tabulator_Workplace_MyChangeRequests = new Guid("9568ed8d-6e32-e211-1b8f-8c89a56499ca");
    }
}
