/*
 * Builds the ordered progress steps shown for a change: a fixed requested step, then either one
 * approval step or the activity steps of the change's latest root process, and a closing fulfilled
 * step. BuildProgressChain loads the change's header row and reads names, state and reason from
 * it. Each step's image and icon come from a state pickup table that is loaded once and cached for
 * the whole process. GetProcessInfo resolves the process through the service locator, and
 * ProcessProgress builds the activity steps; any of those steps that lack an image or icon get the
 * pickup entry for value 10002.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using Valnonex.Common;
using Valnonex.Hosting.Contracts.DependencyResolver;
using Valnonex.Resources;
using Valnonex.ServiceRepository.Contracts.Components.Monitoring;
using Valnonex.ServiceRepository.Contracts.ServiceContracts;
using Valnonex.ServiceRepository.BizLogic.Components;
using talnerex.ServiceManager.Common.DataContracts;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.DataLayer;

namespace talnerex.ServiceManager.BizLogic.Components
{
    public class ChangeProgress
    {
        /// <summary>
        /// One row of the state pickup: the numeric state value plus the image URL and icon shown
        /// for it.
        /// </summary>
        private class PickupValue
        {
            public int Value { get; set; }
            public string ImageUrl { get; set; }
            public string Icon { get; set; }
        }

        /// <summary>
        /// Set on first access and shared by all instances; it is only assigned while null, so
        /// pickup rows changed later in the process lifetime are not seen here.
        /// </summary>
        private static PickupValue[] _changeStatePickupValues;

        private static PickupValue[] ChangeStatePickupValues
        {
            get
            {
                if (_changeStatePickupValues == null)
                {
                    // A null table from the broker still caches an empty, non-null array, so the
                    // load is not repeated and every lookup below then yields null image and icon.
                    _changeStatePickupValues = GetPickupValues("SPSCommonPickupObjectStatus", "StateGroup = 84");
                }

                return _changeStatePickupValues;
            }
        }

        /// <summary>
        /// Builds the state chain progress for change.
        /// </summary>
        /// <param name="changeObjectId">The change.</param>
        /// <returns></returns>
        public ProgressChainItem[] BuildProgressChain(Guid changeObjectId)
        {
            string progressImageUrl;
            string progressIcon;

            // The user and role display expressions are placed into the field list so the query
            // returns display text for the linked objects; Initiator, Creator and Recipient all
            // use the user expression, RecipientRole the role expression.
            var initiatorClassDisplayExpr = SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSUserClassBase", "DisplayExpression");
            var recipientRoleClassDisplayExpr = SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSScRoleClassBase", "DisplayExpression");

            var changeHdr = FragmentRequestBase.SimpleLoad(SVMConst.ActivityClassBaseId,
                $"Initiator[{initiatorClassDisplayExpr}] As InitiatorName, Creator[{initiatorClassDisplayExpr}] As CreatorName, Recipient[{initiatorClassDisplayExpr}] As ResponsibleName, RecipientRole[{recipientRoleClassDisplayExpr}] As ResponsibleRoleName, CreatedDate, T(SPSCommonClassBase).State  As State, T(SPSCommonClassBase).Reason  As Reason",
                $"[Expression-ObjectID] = '{changeObjectId}'");
            // An unknown change id yields an empty chain, with no requested or fulfilled step
            // either.
            if (changeHdr.Rows.Count == 0)
                return new ProgressChainItem[0];

            var progressChain = new List<ProgressChainItem>();
            var hdr = changeHdr.Rows[0];
            // State must be present as an int, since it is cast directly; Reason falls back to -1
            // when it cannot be parsed, which lands in the default branch of the switch below.
            var currentState = (int)hdr["State"];
            var result = ConvertHelper.ParseInt(hdr["Reason"], -1);

            var recipientRoleNameValue = hdr["ResponsibleRoleName"];
            // The role name wins when the column holds a string; a DBNull role is not a string, so
            // the user's name is used instead, and a DBNull user name becomes an empty string
            // through ToString.
            var recipientName = (recipientRoleNameValue is string) ?  (string)recipientRoleNameValue : hdr["ResponsibleName"].ToString();

            var createdByValue = hdr["InitiatorName"];
            // Same fallback as above: the initiator's display name, otherwise the creator's.
            var createdByName = (createdByValue is string) ? (string)createdByValue : hdr["CreatorName"].ToString();

            // Requested
            var progressItem = new ProgressChainItem
            {
                Title = GetPageString("Progress.Requested"),
                Text1 = string.IsNullOrEmpty(createdByName) ? string.Empty : WebUtility.HtmlEncode(createdByName),
                ImageSkinID = "imageSubmittedOrder",

                ImageUrl = ChangeStatePickupValues.Where(p => p.Value == 10001).FirstOrDefault()?.ImageUrl,
                Icon = ChangeStatePickupValues.Where(p => p.Value == 10001).FirstOrDefault()?.Icon,
            };

            progressChain.Add(progressItem);

            //this context can be pending/in progress
            progressImageUrl = ChangeStatePickupValues.Where(p => p.Value == 10002).FirstOrDefault()?.ImageUrl;
            progressIcon = ChangeStatePickupValues.Where(p => p.Value == 10002).FirstOrDefault()?.Icon;

            //Not approved yet
            if (currentState == 10001)
            {
                // For state 10001 no process is looked up; this single active step stands in for
                // all activity steps.
                progressItem = new ProgressChainItem
                {
                    Title = GetPageString("Progress.Agree"),
                    Text1 = GetPageString("Progress.InProgress"),
                    ImageUrl = progressImageUrl,
                    Icon = progressIcon,
                    IsActiveStep = true
                };

                progressChain.Add(progressItem);
            }
            else
            {
                // Activities
                //get the process od this change
                var processInfo = this.GetProcessInfo(changeObjectId);
                // A change without a tracked process adds no middle steps, so the chain is just
                // the requested and fulfilled steps.
                if (processInfo != null)
                {
                    // The localized completed, pending and in-progress texts are handed to the
                    // shared process builder for use on its steps.
                    var progressChainActivitesFromProcess = ProcessProgress.BuildProgressChainForProcess(processInfo,GetPageString("Progress.Completed"),
                GetPageString("Progress.Pending"),
                GetPageString("Progress.InProgress"));
                    if (progressChainActivitesFromProcess != null && progressChainActivitesFromProcess.Length > 0)
                    {

                        // Blank or whitespace image and icon values on the process steps are
                        // filled with the 10002 entry; values already set are kept.
                        Array.ForEach(progressChainActivitesFromProcess, subItem =>
                        {
                            if (string.IsNullOrWhiteSpace(subItem.ImageUrl))
                            {
                                subItem.ImageUrl = progressImageUrl;
                            }
                            if (string.IsNullOrWhiteSpace(subItem.Icon))
                            {
                                subItem.Icon = progressIcon;
                            }
                        });

                        progressChain.AddRange(progressChainActivitesFromProcess);
                    }
                }
            }

            // These defaults hold for every state other than 10013, so an open change shows the
            // fulfilled step as pending.
            var isFulfilled1Text = "Progress.Pending";
            var imageFulfilled = "imageFulfilledPending";
            // Fulfilled state
            if (currentState == 10013)
            {
                // Once the change reaches 10013, no earlier step stays highlighted, including any
                // active step returned from the process builder.
                progressChain.Where(i => i.IsActiveStep).ToList().ForEach(i => i.IsActiveStep = false);

                // Reason picks the outcome text and image: for example, reason 10014 gives Denied
                // with the canceled image, and the -1 produced by an empty reason falls to
                // Canceled.
                switch (result)
                {
                    case 10010:
                    case 10011:
                        isFulfilled1Text = "Progress.Completed";
                        imageFulfilled = "imageFulfilledCompleted";
                        break;
                    case 10014:
                        isFulfilled1Text = "Progress.Denied";
                        imageFulfilled = "imageFulfilledCanceled";
                        break;
                    case 10013:
                        isFulfilled1Text = "Progress.Withdrawn";
                        imageFulfilled = "imageFulfilledCanceled";
                        break;
                    default: // determined when no result has been set
                        isFulfilled1Text = "Progress.Canceled";
                        imageFulfilled = "imageFulfilledCanceled";
                        break;
                }
            }

            // The closing step is never active; Text2 carries the HTML-encoded responsible name,
            // or an empty string when there is none.
            progressItem = new ProgressChainItem
            {
                Title = GetPageString("Progress.Fulfilled"),
                Text1 = GetPageString(isFulfilled1Text),
                Text2 = string.IsNullOrEmpty(recipientName) ? string.Empty : WebUtility.HtmlEncode(recipientName),
                ImageSkinID = imageFulfilled,
                IsActiveStep = false,

                ImageUrl = ChangeStatePickupValues.Where(p => p.Value == 10013).FirstOrDefault()?.ImageUrl,
                Icon = ChangeStatePickupValues.Where(p => p.Value == 10013).FirstOrDefault()?.Icon,
            };

            progressChain.Add(progressItem);

            return progressChain.ToArray();
        }

        private static string GetPageString(string id)
        {
            return GRM.GetString(typeof(ChangeProgress), id);
        }

        /// <summary>
        /// Asks only for the latest root process linked to the change with related object type 1;
        /// if several are returned, the first is used, and none gives null.
        /// </summary>
        private ProcessTrackingInfo GetProcessInfo(Guid changeObjectId)
        {
            var search = new ProcessTrackingSearchCreteria
            {
                RelatedObjectId = changeObjectId,
                RelatedObjectTypes = new[] { 1 },
                OnlyRootProcess = true,
                OnlyLatest = true,
            };

            var processService = ServiceLocator.Current.GetInstance<IProcessTrackingService>();
            var progresses = processService.FindProcesses(search);
            if (progresses.Length > 0)
            {
                return processService.GetProcessInfo(progresses[0].ProcessId);
            }

            return null;
        }

        /// <summary>
        /// Flattens the pickup table into PickupValue rows: an unparsable Value becomes -1, a
        /// missing Image or Icon becomes an empty string, and a null table gives an empty array.
        /// </summary>
        private static PickupValue[] GetPickupValues(string pickupName, string filter)
        {
            DataTable dataTable = PickupBroker.Instance.GetPickupDataTable(pickupName, filter, string.Empty);
            return dataTable != null ? dataTable.Select().Select(row => new PickupValue() { Value = ConvertHelper.ParseInt(row["Value"], -1), ImageUrl = ConvertHelper.ParseString(row["Image"], string.Empty), Icon = ConvertHelper.ParseString(row["Icon"], string.Empty)}).ToArray() : new PickupValue[0];
        }
    }
}
