/*
 * Implements the incident service. Creating, merging, closing, rating, reopening, withdrawing and
 * commenting are all passed to an ActivityIncident business object, built either from an id or
 * through the base class's CreateBusinessComponent. Account and computer commands resolve
 * IAccountService or IIncidentManagementService from ContainerFactory.Resolver on every call and
 * simply delegate to them. Mobile device commands either start an asynchronous connector workflow
 * or call IMobileService directly. In the direct case, each call writes a journal entry on the
 * incident recording the operation and whether it succeeded. GetMobileDeviceByIncident reads the
 * incident's linked mobile asset through a fragment query.
 */
using System;
using AutoMapper;
using talnerex.SPS.Contracts.AssetManager;
using talnerex.SPS.Contracts.Connectors.AirWatch;
using talnerex.SPS.Contracts.MasterData.DataContracts;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using Valnonex.Hosting.Contracts;
using Valnonex.Common;
using Valnonex.Contracts.Platform.Connector;
using Valnonex.Contracts.Platform.Journal;
using Valnonex.Contracts.Platform.General;
using Valnonex.Contracts.ServiceManagement.DataContracts;
using Valnonex.Contracts.ServiceManagement.ServiceContracts;
using Valnonex.Services.Workflow;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Security;
using talnerex.ServiceManager.BizLogic.Components;
using talnerex.ServiceManager.BizLogic.Services;
using talnerex.ServiceManager.Common.DataContracts;
using Valnonex.Common.Html;
using Valnonex.BizLogic.Common.Journal;
using Valnonex.ServiceRepository.Contracts;
using Valnonex.BizLogic.Common.Contexts;
using Valnonex.ServiceManager.Contracts.ServiceContracts;
using DataReader = talnerex.SPS.DataLayer.DataReader;

namespace talnerex.ServiceManager.BizLogic.Services
{
	/// <summary>
	/// Incident service.
	/// </summary>
	public class IncidentService : BaseActivityFacade<ActivityIncident>, Valnonex.Contracts.ServiceManagement.ServiceContracts.ISvmIncidentService
	{
        /// <summary>
        /// Asset type id that GetMobileDeviceByIncident requires the incident's asset to carry; the
        /// literal equals the class id that AddMDMActionJournal reads device data from.
        /// </summary>
        private static readonly Guid MobileDeviceTypeId = new Guid("6fde3427-ec80-4436-8553-11ecbdb0ab43");

         /// <summary>
         /// Local list of device operations used for journaling. AddMDMActionJournal stores a
         /// member's numeric value as the SPSMDMPickupActivity pickup value, so RetrieveCurrentInfo
         /// is written as 0 and LocateDeviceOnMap as 7. Reordering or inserting members changes
         /// what journal entries resolve to.
         /// </summary>
         private enum MobileManagementOperation : int
        {
            RetrieveCurrentInfo,
            CorporateWipe,
            FullWipe,
            LockDevice,
            ClearPasscode,
            SendMessage,
            FindDevice,
            LocateDeviceOnMap
          }

		#region Methods

        /// <summary>
        /// Create an incident from SSP.
        /// </summary>
        /// <param name="info">Raw incident information as it is provided via the SSP.</param>
        public void CreateIncidentFromSSP(IncidentInfo info)
        {
            // The flag is set on the caller's own info object, so it stays true after the call;
            // the new incident id returned by CreateIncident is discarded here.
            info.SkipSettingOwner = true;
            this.CreateIncident(info);
        }

		/// <summary>
		/// Builds a business component keyed by info.ObjectID, lets it persist the incident, and
		/// returns the component's ObjectId, which is the id the created incident ends up with.
		/// </summary>
		public Guid CreateIncident(IncidentInfo info)
		{
			// To create a new instance of SPSActivityClassIncident:
            var newIncident = CreateBusinessComponent(info.ObjectID);

			// Then the newly created instance will be used to create an incident in the database:
			newIncident.CreateIncident(info);

			// At last the object id of the created incident will be returned to the client:
			return newIncident.ObjectId;
		}

        public void MergeIncidents(MergeTicketsInfo info)
        {
            // The target is checked first, so an empty target fails even when there is nothing to
            // merge.
            if (info.TargetObjectId == Guid.Empty)
            {
                throw new ArgumentException("Target Incident Id is mandatory");
            }

            // A null or empty source list is a silent no-op, and no target object is loaded in
            // that case.
            if (info.ObjectIds == null || info.ObjectIds.Length == 0)
                return;

            var mergeTargetIncident = new ActivityIncident(info.TargetObjectId);
            // The whole info, including the source ids, is handed to the target, which performs
            // the merge itself.
            mergeTargetIncident.MergeWith(info);
        }

        public void Close(Guid[] incidentIds, IncidentCloseInfo info)
        {
            // Each id is closed in turn with the same info, and info.Id is ignored on this path.
            // If one close throws, the remaining ids are not processed, while those already closed
            // stay closed.
            foreach (var id in incidentIds)
            {
                this.Close(id, info);
            }
        }

        public void Close(IncidentCloseInfo info)
        {
            // This overload takes the id from info and rejects Guid.Empty before any business
            // object is created.
            if (info.Id == Guid.Empty)
            {
                throw new ArgumentException("Closing Ticket ID is not defined");
            }

            this.Close(info.Id, info);
        }

        private void Close(Guid incidentId, IncidentCloseInfo info)
        {
            // Notification and cascade options from info are copied onto the component before its
            // Close runs, so that call sees them.
            var businessObject = this.CreateBusinessComponent(incidentId);
            businessObject.SendMailToAttachedUsers = info.SendMailToUsers;
            businessObject.SendMailToInitiator = info.SendMailToInitiator;
            businessObject.CloseRelatedIncidents = info.CloseRelatedIncidents;
            businessObject.InformFurtherUsers = info.InformFurtherUsers;
            businessObject.CausedByTickets = info.CausedByTickets;
            businessObject.Close(info);
        }

        public void Rate(Guid incidentId, int rate, string comments)
        {
            // The ArgumentException names the incidentId parameter. The rate value itself is not
            // range-checked here and goes straight to ActivityIncident.Rate.
            if (incidentId == Guid.Empty)
            {
                throw new ArgumentException("Incident ID is mandatory", "incidentId");
            }

            var incident = new ActivityIncident(incidentId);
            incident.Rate(rate, comments);
        }

        public void Rate(RatingInfo info)
        {
            // Unpacks RatingInfo and casts its Rate to int before delegating to the id-based Rate,
            // so the empty-id check applies here too.
            this.Rate(info.Id, (int)info.Rate, info.Comments);
        }

        /// <summary>
        /// Reopens the given incident info.
        /// </summary>
        /// <param name="info">The info.</param>
        public void Reopen(ReopenTicketInfo info)
        {
            if (info.Id == Guid.Empty)
            {
                throw new ArgumentException("Id of the reopenning ticket is not defined");
            }
            // Both a plain-text and an HTML reason are passed through as given; unlike Withdraw,
            // this method does not derive one from the other.
            var incident = new ActivityIncident(info.Id);
            incident.Reopen(info.ReasonText, info.ReasonHtml);
        }


        /// <summary>
        /// No empty-id check is made here, unlike Rate and Reopen.
        /// </summary>
        public void Withdraw(Guid incidentId, string comments, bool journalEntryVisibleInPortal)
        {
            var incident = new ActivityIncident(incidentId);
            // The comments are converted to HTML, so the incident receives both the plain text and
            // an HTML form of the same reason.
            var msgHTML = HtmlConverter.ConvertPlainTextToHtml(comments); 
            incident.Withdraw(comments, msgHTML, journalEntryVisibleInPortal);
        }

        public void Withdraw(WithdrawIncidentInfo info)
        {
            // Unpacks WithdrawIncidentInfo, passing its Reasons as the comment text.
            this.Withdraw(info.IncidentId, info.Reasons, info.JournalEntryVisibleInPortal);
        }

		public void AddComment(Guid incidentObjectId, string comment, bool visibleInPortal)
		{
			// The visibleInPortal flag goes unchanged to ActivityIncident.AddComment.
			var incident = new ActivityIncident(incidentObjectId);
			incident.AddComment(comment, visibleInPortal);
		}
        
        public Guid GetAccountForObject(string objectType, Guid objectId)
        {
            // IAccountService is resolved from the container on each call rather than held in a
            // field; every account and computer command below follows the same pattern.
            var accountService = ContainerFactory.Resolver.Get<IAccountService>();
            return accountService.GetAccountForObject(objectType, objectId);
        }

        #region Account Commands

        public bool IsResetActionEnabled(Guid accountId)
        {
            var accountService = ContainerFactory.Resolver.Get<IAccountService>();
            return accountService.IsResetActionEnabled(accountId);
        }

        public void ResetAccount(ResetAccountInfo data)
        {
            var accountService = ContainerFactory.Resolver.Get<IAccountService>();
            accountService.ResetAccount(data);
        }

        #endregion

        #region Computer Commands

        public SelectComputerInfo GetReinstallSelectComputerInfo(Guid ticketObjectId)
        {
            // Computer commands are thin pass-throughs to IIncidentManagementService, forwarding
            // ticket ids, computer ids and data objects unchanged.
            var incidentManagementService = ContainerFactory.Resolver.Get<IIncidentManagementService>();
            return incidentManagementService.GetReinstallSelectComputerInfo(ticketObjectId);
        }

        public void ReinstallComputer(ReinstallComputerInfo data)
        {
            var incidentManagementService = ContainerFactory.Resolver.Get<IIncidentManagementService>();
            incidentManagementService.ReinstallComputer(data);
        }

        public SelectComputerInfo GetRecoverSelectedComputerInfo(Guid ticketObjectId)
        {
            var incidentManagementService = ContainerFactory.Resolver.Get<IIncidentManagementService>();
            return incidentManagementService.GetRecoverSelectedComputerInfo(ticketObjectId);
        }

        public RecoverComputerImageInfo GetBackupImages(Guid computerID)
        {
            var incidentManagementService = ContainerFactory.Resolver.Get<IIncidentManagementService>();
            return incidentManagementService.GetBackupImages(computerID);
        }

        public void RecoverComputer(RecoverComputerInfo data)
        {
            var incidentManagementService = ContainerFactory.Resolver.Get<IIncidentManagementService>();
            incidentManagementService.RecoverComputer(data);
        }
        #endregion

        #region MDM Commands

        public bool ClearPasscode(Guid incidentObjectId, Guid mobileDeviceId)
        {
            // Runs the device operation, journals its result on the incident whether it succeeded
            // or failed, and returns that result. The other direct device commands below follow
            // this pattern; only SendMessage passes text to the journal.
            var mobileService = GetMobileService();
            var result = mobileService.ClearPasscode(mobileDeviceId);

            AddMDMActionJournal(incidentObjectId, mobileDeviceId, MobileManagementOperation.ClearPasscode, result, string.Empty);
            
            return result;
        }

        public bool CorporateWipe(Guid incidentObjectId, Guid mobileDeviceId)
        {
            var mobileService = GetMobileService();
            var result = mobileService.CorporateWipe(mobileDeviceId);
            
            AddMDMActionJournal(incidentObjectId, mobileDeviceId, MobileManagementOperation.CorporateWipe, result, string.Empty);
            
            return result;
        }

        public bool FullWipe(Guid incidentObjectId, Guid mobileDeviceId)
        {
            var mobileService = GetMobileService();
            var result = mobileService.FullWipe(mobileDeviceId);

            AddMDMActionJournal(incidentObjectId, mobileDeviceId, MobileManagementOperation.FullWipe, result, string.Empty);

            return result;
        }

        public bool LocateDeviceOnMap(Guid incidentObjectId, Guid mobileDeviceId)
        {
            var mobileService = GetMobileService();
            var result = mobileService.LocateDeviceOnMap(mobileDeviceId);

            AddMDMActionJournal(incidentObjectId, mobileDeviceId, MobileManagementOperation.LocateDeviceOnMap, result, string.Empty);

            return result;
        }

        public bool LockDevice(Guid incidentObjectId, Guid mobileDeviceId)
        {
            var mobileService = GetMobileService();
            var result = mobileService.LockDevice(mobileDeviceId);

            AddMDMActionJournal(incidentObjectId, mobileDeviceId, MobileManagementOperation.LockDevice, result, string.Empty);

            return result;
        }

         public bool RetrieveCurrentInfo(Guid incidentObjectId, Guid mobileDeviceId)
        {
            var mobileService = GetMobileService();
            var result = mobileService.RetrieveCurrentInfo(mobileDeviceId);

            AddMDMActionJournal(incidentObjectId, mobileDeviceId, MobileManagementOperation.RetrieveCurrentInfo, result, string.Empty);

            return result;
        }

        public bool SendMessage(Guid incidentObjectId, Guid mobileDeviceId, string messageText)
        {
            var mobileService = GetMobileService();
            // The message text is sent to the device and, when not empty, also stored as a journal
            // parameter.
            var result= mobileService.SendMessage(mobileDeviceId, messageText);

            AddMDMActionJournal(incidentObjectId, mobileDeviceId, MobileManagementOperation.SendMessage, result, messageText);

            return result;
        }

        public MobileDeviceInfo GetMobileDeviceByIncident(Guid incidentObjectId)
        {
            // The result starts as a new MobileDeviceInfo and is returned unchanged when no row
            // matches, so callers get its default values rather than null.
            var result = new MobileDeviceInfo();
            // The query starts from the incident and reads the name, MDM id, provisioning
            // location, object id and OS name of its linked asset. The where clause keeps only the
            // matching incident whose asset type is MobileDeviceTypeId, so an incident linked to
            // another kind of asset yields no row.
            var reader = new  FragmentRequestBase("SPSActivityClassIncident", ColumnSelectOption.List,
                                      "Asset.T(SPSAssetClassMobile).MDMDeviceID as MDMDeviceID, Asset.T(SPSComputerClassBase).ProvisioningLocation as MDMLocation, Asset.T(SPSComputerClassBase).Name as MobileDeviceName, Asset.[Expression-ObjectId] as MobileDeviceObjectId, Asset.T(SPSComputerClassOS).Name as MobileDeviceOsName")
            {
                Where =
                    string.Format("[Expression-ObjectId] = '{0}' AND Asset.T(SPSCommonClassBase).TypeId = '{1}'",
                                  incidentObjectId, MobileDeviceTypeId)
            };
            reader.Load();
            var rows = reader.DataSet.Tables[0].Rows;
            
            // Only the first row is read. Unparsable or missing values fall back to an empty
            // string, -1 for the device id, and Guid.Empty for the guids.
            if (rows.Count>0)
            {
                result.Name = ConvertHelper.ParseString(rows[0]["MobileDeviceName"], string.Empty);
                result.ID = ConvertHelper.ParseInt(rows[0]["MDMDeviceID"], -1);
                result.LocationID = ConvertHelper.ParseGuid(rows[0]["MDMLocation"], Guid.Empty);
                result.ObjectID = ConvertHelper.ParseGuid(rows[0]["MobileDeviceObjectId"], Guid.Empty);
                // The OS name is lower-cased, so callers compare against lower-case text.
                result.OSName = ConvertHelper.ParseString(rows[0]["MobileDeviceOsName"], string.Empty).ToLower();
            }    
            
            return result;
        }

     
        public bool SetMobileDeviceActivity(Guid incidentObjectId, Guid mobileDeviceId, MobileDeviceManagementAction activity, string sendMessageText, bool airWatchDataProviderIsUsed, bool silverbackDataProviderIsUsed, Guid connectorConfigurationId, string connectorPassword)
        {
            // The result defaults to true. It is therefore returned as true when either id is
            // empty, when a workflow is started, and for an action that matches no case.
            var result = true;
            if (incidentObjectId != Guid.Empty && mobileDeviceId != Guid.Empty)
            {
               // If either data provider flag is set, the action is handed to a workflow and not
               // run here, and the method does not wait for the workflow's outcome.
               var startWorkflow = airWatchDataProviderIsUsed || silverbackDataProviderIsUsed;
                if (startWorkflow)
                {
                    StartActionsWf(mobileDeviceId, incidentObjectId, activity, airWatchDataProviderIsUsed, connectorConfigurationId, connectorPassword);
                }
                else
                {
                    // Otherwise the action runs synchronously through the matching method, which
                    // also journals it; sendMessageText is used only for SendMessage.
                    switch (activity)
                    {
                        case MobileDeviceManagementAction.RetrieveCurrentInfo:
                            result = RetrieveCurrentInfo(incidentObjectId, mobileDeviceId);
                            break;

                        case MobileDeviceManagementAction.CorporateWipe:
                            result = CorporateWipe(incidentObjectId, mobileDeviceId);
                            break;

                        case MobileDeviceManagementAction.FullWipe:
                            result = FullWipe(incidentObjectId, mobileDeviceId);
                            break;

                        case MobileDeviceManagementAction.LockDevice:
                            result = LockDevice(incidentObjectId, mobileDeviceId);
                            break;

                        case MobileDeviceManagementAction.ClearPasscode:
                            result = ClearPasscode(incidentObjectId, mobileDeviceId);
                            break;

                        case MobileDeviceManagementAction.SendMessage:
                            result = SendMessage(incidentObjectId, mobileDeviceId, sendMessageText);
                            break;

                        case MobileDeviceManagementAction.LocateDeviceOnMap:
                            result = LocateDeviceOnMap(incidentObjectId, mobileDeviceId);
                            break;
                    }
                 }
            }
            return result;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Resolved anew from the container on each call.
        /// </summary>
        private IMobileService GetMobileService()
        {
            return ContainerFactory.Resolver.Get<IMobileService>();
        }

        private static void AddMDMActionJournal(Guid incidentObjectId, Guid mobileDeviceId, MobileManagementOperation operation, bool operationResult, string sendMessageText)
        {
            var mobileClassId = new Guid("6fde3427-ec80-4436-8553-11ecbdb0ab43"); // SPSAssetClassMobile
            // Parameter type id for the deviceName journal parameter.
            var deviceNameParameterTypeId = new Guid("fa39c26a-fb1a-4912-9576-69095ba38845");

            // getting mobile device id, not attach of mobile device
            var deviceId = (Guid)DataReader.ObjectReader.GetValue(mobileClassId, mobileDeviceId, "RelatedSPSAssetClassMobile.ID");
            // deviceId above is the RelatedSPSAssetClassMobile.ID value of the mobile object,
            // unboxed to Guid, so a null value would throw before any journal entry is created.
            ActivityAction action;

            // A successful SendMessage gets its own action, and every other success shares one
            // action. A failure of any operation maps to the same failed action.
            if (operation == MobileManagementOperation.SendMessage)
            {
                action = operationResult
                             ? ActivityAction.AirWatchDeviceActionSendMessageSucceed
                             : ActivityAction.AirWatchDeviceActionFailed;
            }
            else
            {
                action = operationResult
                             ? ActivityAction.AirWatchDeviceActionSucceed
                             : ActivityAction.AirWatchDeviceActionFailed;
            }
            // The entry is attached to the incident with SVMConst.IncidentTypeId and the chosen
            // action as its int code, and is credited to the current interactive user's fragment
            // id.
            var journalEntry = new JournalEntry(incidentObjectId, SVMConst.IncidentTypeId, (int)action)
                {
                    Creator = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID
                };

            journalEntry.Parameters.Add(new JournalEntryDataObjectParameter("deviceName", deviceNameParameterTypeId, deviceId));
            // The operation is recorded as its enum integer in the SPSMDMPickupActivity pickup
            // list; for example, FullWipe is stored as 2.
            journalEntry.Parameters.Add(new JournalEntryPickupValueParameter("operationName", "SPSMDMPickupActivity",
                                                                             (int) operation));
            // The message parameter is added only for SendMessage with non-empty text.
            if (operation == MobileManagementOperation.SendMessage && !string.IsNullOrEmpty(sendMessageText))
            {
                journalEntry.Parameters.AddStringParameter("message", sendMessageText);
            }
            JournalManager.AddJournalEntry(journalEntry);
        }

        private static void StartActionsWf(Guid mobileDeviceId, Guid incidentObjectId, MobileDeviceManagementAction activity, bool airWatchDataProviderIsUsed, Guid connectorConfigurationId, string connectorPassword)
        {
            // When airWatchDataProviderIsUsed is true, the first workflow name is chosen even if
            // the other flag is also set. Otherwise the second name is used, so this must only be
            // called when one flag is set, as SetMobileDeviceActivity does.
            var workflowName = airWatchDataProviderIsUsed ? "Connectors.AirWatch.DeviceActions" : "Connectors.Silverback.DeviceActions";

            var workflow = new WorkflowFactoryAsync(workflowName);

            // The arguments are built and the workflow is started inside the culture context,
            // which is disposed once StartWorkflow returns.
            using (new WorkflowSystemCultureContext())
            {
                // The connector password is wrapped in SecureData inside a ConnectorRunInfo
                // together with the configuration id. The action is passed as the
                // MobileDeviceManagementAction value, not as the local enum.
                var args = new[]
                {
                    new WorkflowArgument("DeviceObjectId", mobileDeviceId),
                    new WorkflowArgument("IncidentObjectId", incidentObjectId),
                    new WorkflowArgument("Action", activity),
                    new WorkflowArgument("ConfigurationInfo", new ConnectorRunInfo
                    {
                        ConfigurationId = connectorConfigurationId,
                        Password = new SecureData(connectorPassword)
                    })
                };
                workflow.StartWorkflow(args);
            }

        }
        #endregion
        #endregion
    }
}
