/*
 * Implements the feedback service. Send checks the global feedback switch, writes any attachments
 * to temporary files, and for poor ratings may open a low-priority incident with those files
 * attached. It then forwards the feedback and files to the feedback server and deletes the
 * temporary files in a finally block. A single dictionary keyed by temp path carries the files
 * through incident attachment, the server client and cleanup, so each step works on the same
 * copies. Enabled only reports the configuration flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Valnonex.Common.DomainModel.Adapter;
using Valnonex.Common.FileSystem;
using Valnonex.Contracts.Platform.Data;
using Valnonex.Contracts.ServiceManagement.DataContracts;
using Valnonex.Contracts.ServiceManagement.ServiceContracts;
using Valnonex.Resources;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DatabaseFileStorage;
using talnerex.SPS.Security;
using talnerex.SPS.Utility.GlobalConfiguration;
using FileHelper = talnerex.SPS.Utility.FileHelper;

namespace talnerex.ServiceManager.BizLogic.Components
{
    public class Feedback : IFeedbackService
    {
        private static string GetLocalizedString(string key)
        {
            return GRM.GetString(typeof(Feedback), key);
        }

        /// <summary>
        /// Returns the current user's name through the user class display expression, or null
        /// unless exactly one row matches.
        /// </summary>
        private static string GetFileUploadedBy()
        {
            var userObjectClassDisplayExp = SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSUserClassBase", "DisplayExpression");

            var dt = FragmentRequestBase.SimpleLoad( SPSDataEngineSchemaReader.ClassGetIDFromName("SPSUserClassBase"),
                $"{userObjectClassDisplayExp} As UserName",
                $"{"ID"} = '{SpsIdentity.Current.UserFragmentID}'");
            return dt.Rows.Count == 1 ? dt.Rows[0]["UserName"].ToString() : null;
        }

        private static string GetFileFolder(Guid incidentId)
        {
            //attachments folder needs format such as "OBJ:{0},{1}" where
            //parameter {0} becomes the attachments folder ID on the SDAttachment store,
            //which in turn will reference to
            //an object such as Incident, Change, etc.
            //parameter {1} is the object type id for the object
            return $"OBJ:{incidentId},{talnerex.ServiceManager.Common.DataContracts.SVMConst.IncidentTypeId}";
        }

        private static void AttachFile(string fileName, DatabaseFile fileInfo)
        {
            var storageService = new StorageService();
            storageService.StoreFile(fileInfo, fileName);
        }

        /// <summary>
        /// Each temp file is stored under the incident's attachment folder with the name and
        /// comment from its FileAttachmentInfo; the dictionary key, a temp path, is what gets
        /// passed to StoreFile.
        /// </summary>
        private static void AttachFilesToIncident(Guid incidentId, Dictionary<string, FileAttachmentInfo> files)
        {
            foreach (var item in files)
            {
                var fileInfo = new DatabaseFile
                {
                    Folder = GetFileFolder(incidentId),
                    Name = item.Value.Name,
                    Comment = item.Value.Comment,
                    UploadedBy = GetFileUploadedBy()
                };
                AttachFile(item.Key, fileInfo);
            }
        }

        /// <summary>
        /// String data is encoded with Encoding.Unicode (UTF-16) and Base64 data is decoded, which
        /// throws FormatException on malformed input; any other format writes nothing.
        /// </summary>
        private static void SaveToFile(string filePath, FileAttachmentInfo file)
        {
            byte[] data;
            switch (file.Format)
            {
                case FileAttachmentInfo.FileAttachmentInfoFormat.String:
                    data = Encoding.Unicode.GetBytes(file.Data);
                    break;
                case FileAttachmentInfo.FileAttachmentInfoFormat.Base64:
                    data = Convert.FromBase64String(file.Data);
                    break;
                default:
                    data = null;
                    break;
            }

            if (data != null)
            {
                using (var fileStream = new FileStream(filePath, FileMode.OpenOrCreate))
                {
                    fileStream.Write(data, 0, data.Length);
                }
            }
        }

        /// <summary>
        /// Each attachment gets its own generated .dat temp path; null or empty input yields an
        /// empty dictionary, so the later loops do nothing.
        /// </summary>
        private static Dictionary<string, FileAttachmentInfo> SaveAttachmentsToFiles(FileAttachmentInfo[] files)
        {
            var filesDic = new Dictionary<string, FileAttachmentInfo>();

            if (files != null && files.Length > 0)
            {
                foreach (var file in files)
                {
                    var filePath = FileHelper.GetTempFileLocation(FileHelper.GenerateTempFileName(".dat"));
                    SaveToFile(filePath, file);
                    filesDic[filePath] = file;
                }
            }

            return filesDic;
        }

        private static void CleanUpFiles(Dictionary<string, FileAttachmentInfo> files)
        {
            foreach (var file in files)
            {
                FileHelper.SafeDeleteFile(file.Key);
            }
        }

        public bool Enabled()
        {
            var feedbackConfiguration = GlobalConfigurationProvider.Instance.FeedbackConfiguration;
            return feedbackConfiguration.Enabled;
        }

        /// <summary>
        /// When feedback is switched off, a localized error is thrown before any temp file is
        /// written.
        /// </summary>
        public void Send(FeedbackInfo feedbackInfo)
        {
            var feedbackConfiguration = GlobalConfigurationProvider.Instance.FeedbackConfiguration;
            if (!feedbackConfiguration.Enabled)
            {
                throw new Exception(GetLocalizedString("SendFeedbackDisabled"));
            }

            var filesDictionary = SaveAttachmentsToFiles(feedbackInfo.Files);

            try
            {
                // Only ratings below 3, for example 1 or 2, create an incident, and only when
                // CreateIncidents is set; the server send below runs for every rating.
                if (feedbackInfo.Rating < 3 && feedbackConfiguration.CreateIncidents)
                {
                    var incService = new Incident();
                    var ticketInfo = new IncidentTicketInfo()
                    {
                        Subject = GetLocalizedString("BadFeedbackSubject"),
                        Description = feedbackInfo.Description
                    };

                    // With no configured category, the ticket keeps its default category.
                    if (feedbackConfiguration.IncidentCategory.HasValue)
                    {
                        ticketInfo.Category = feedbackConfiguration.IncidentCategory.Value;
                    }

                    // The ticket is raised for the interactive user with low impact, low urgency
                    // and phone as the entry channel.
                    ticketInfo.User = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;
                    ticketInfo.Impact = (int)ScTicketImpact.Low;
                    ticketInfo.Urgency = (int)ScTicketUrgency.Low;
                    ticketInfo.EntryBy = (int)ScTicketEntryBy.Phone;
                    var incidentId = incService.Create(ticketInfo);
                    // The incident id returned by Create determines the folder the files are
                    // attached under.
                    AttachFilesToIncident(incidentId, filesDictionary);
                }

                var feedbackClient = new FeedbackServerClient();
                feedbackClient.Send(feedbackInfo, filesDictionary);
            }
            finally
            {
                CleanUpFiles(filesDictionary);
            }
        }
    }
}
