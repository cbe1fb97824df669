/*
 * Adds or removes an account or computer as a member of a directory security group, and keeps the
 * stored group object and the directory in step. AssignADGroup reads the target's and the group's
 * directory object GUIDs and the group's domain from the data layer. It then changes the group's
 * relation and member fragment rows, saves them through UpdateGroup, and only after that calls the
 * directory through AdHelper. The uSNChanged value that the directory call returns is written back
 * and saved again. A static lock makes every call in the process run one at a time, and any
 * exception becomes a failed ResultInfo instead of propagating.
 */
using System;
using talnerex.SPS.Connectors.ActiveDirectory;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.DataLayer;
using DataReader = talnerex.SPS.DataLayer.DataReader;
using talnerex.SPS.DataLayer.DataReader;

namespace talnerex.Portal.BizLayer.Components
{
    public class ADGroup
    {
        /// <summary>
        /// Static, so AssignADGroup calls on different instances also wait for one another.
        /// </summary>
        private static object lockObject = new object();
        private IAdHelper _adHelper;
        /// <summary>
        /// Creates the default AdHelper on first use unless the internal constructor supplied one;
        /// only code in this class can replace it.
        /// </summary>
        internal IAdHelper AdHelper
        {
            get
            {
                return _adHelper ?? (_adHelper = new AdHelper());
            }
            private set
            {
                _adHelper = value;
            }
        }
        /// <summary>
        /// Type ID passed to ObjectBroker.GetObject to load the group as a full SPSObject.
        /// </summary>
        internal string AdGroupTypeId = "b3fcfe0a-5fd8-4882-afb4-e92e97c14312";
        
        public ADGroup()
        {
            
        }

        /// <summary>
        /// Lets code in this assembly supply its own IAdHelper, so the directory calls can be
        /// replaced without changing the rest of the flow.
        /// </summary>
        internal ADGroup(IAdHelper adHelper)
        {
            AdHelper = adHelper;
        }

        /// <summary>
        /// isAccount picks the kind of member. True reads the account ID from T(SPSAccountClassAD),
        /// uses relation Members and takes the ADCn name. False reads the computer ID, uses
        /// relation Groups and takes the computer's ADPath. isInstall picks add or remove, and
        /// Failed is set only when an exception occurred.
        /// </summary>
        public ResultInfo AssignADGroup(Guid adgroupId, Guid targetId, bool isAccount, bool isInstall)
        {
            lock (lockObject)
            {
                ResultInfo result = new ResultInfo();

                try
                {
                    // The target's directory GUID must exist before anything is changed; a result
                    // equal to the fallback given to ParseGuid stops the call with a localized
                    // error.
                    Guid targetAdoid = Valnonex.Common.ConvertHelper.ParseGuid(DataReader.ClassReader.GetValue("SPSCommonClassBase", targetId, "T(SPSCommonClassLdap).ObjectGuid"), Guid.Empty);
                    
                    if (targetAdoid == Guid.Empty)
                    {
                        throw new Exception(Valnonex.Resources.GRM.GetString(typeof(ADGroup), "Error.NoTargetADOID"));
                    }

                    // A direct cast: a null or non-Guid value throws here, and the catch reports
                    // it as a failure.
                    Guid accountId = (Guid)DataReader.ClassReader.GetValue("SPSCommonClassBase", targetId, isAccount ? "T(SPSAccountClassAD).ID" : "T(SPSComputerClassAD).ID");
                    Guid adGroupIdVal = (Guid)DataReader.ClassReader.GetValue("SPSSecurityGroupClassAD", adgroupId, "[Expression-ObjectID]");
                    string allProperty = isAccount ? "Members" : "Groups";

                    // The group is loaded as a full object because its relations, fragments and
                    // LDAP fields are changed and saved below.
                    SPSObject targetObject = ObjectBroker.GetObject(new Guid(AdGroupTypeId), adGroupIdVal);

                    Guid adGroupAdoid = Valnonex.Common.ConvertHelper.ParseGuid(targetObject["SPSCommonClassLdap"]["ObjectGuid"], Guid.Empty);
                    
                    if (adGroupAdoid == Guid.Empty)
                    {
                        throw new Exception(Valnonex.Resources.GRM.GetString(typeof(ADGroup), "Error.NoGroupADOID"));
                    }

                    Guid domainId = Valnonex.Common.ConvertHelper.ParseGuid(targetObject["SPSSecurityGroupClassAD"]["Domain"], Guid.Empty);
                    
                    if (domainId == Guid.Empty)
                    {
                        throw new Exception(Valnonex.Resources.GRM.GetString(typeof(ADGroup), "Error.NoDomain"));
                    }

                    // The domain reference is turned into its object ID before loading, in the
                    // same way as the group.
                    Guid domainIdVal = (Guid)DataReader.ClassReader.GetValue("SPSADDomainClassBase", domainId, "[Expression-ObjectID]");

                    SPSObject domainObject = ObjectBroker.GetObject(talnerex.SPS.BizLayer.Objects.ADDomainType.Type, domainIdVal);

                    // Only Expression-ObjectID and ADName are used later. The ID matches the
                    // member fragment rows, and ADName becomes the fragment's DistinguishedName.
                    ClassReaderResult accountValues = isAccount ?
                        DataReader.ClassReader.GetValues("SPSAccountClassAD", accountId, "[Expression-ObjectID], [ADCn] as [ADName]") :
                        DataReader.ClassReader.GetValues("SPSCommonClassBase", targetId, "[Expression-ObjectID], T(SPSComputerClassBase)[ADPath] as [ADName]");

                    long usnChanged;

                    // Both branches keep one order: relation change, fragment sync, save with
                    // history, then the directory call. A directory exception therefore reaches
                    // the catch after the store was already saved, and the uSNChanged write is
                    // skipped.
                    if (isInstall)
                    {
                        targetObject.Related["SPSSecurityGroupClassAD", allProperty].AddRef(accountId);

                        AddMembershipSync(adGroupIdVal, accountValues, targetObject);

                        UpdateGroup(targetObject);

                        AdHelper.AddMemberToGroup(domainObject, adGroupAdoid, targetAdoid, out usnChanged);
                    }
                    else
                    {
                        targetObject.Related["SPSSecurityGroupClassAD", allProperty].RemoveRef(accountId);

                        RemoveMembershipSync(adGroupIdVal, accountValues, targetObject);

                        UpdateGroup(targetObject);

                        AdHelper.RemoveMemberFromGroup(domainObject, adGroupAdoid, targetAdoid, out usnChanged);
                    }
                    // Stores the change sequence number returned by the directory add or remove;
                    // this second Update runs outside the history transaction of UpdateGroup.
                    targetObject["SPSCommonClassLdap"]["uSNChanged"] = usnChanged;
                    targetObject.Update();
                }
                catch (Exception ex)
                {
                    // Every exception, including the localized errors thrown above, is reported
                    // through the result, so the caller never sees one thrown.
                    result.Failed = true;
                    result.ErrorMessage = ex.Message;
                }
                return result;
            }
        }

        /// <summary>
        /// Saves the group inside a transaction scope tagged with a history context: a new
        /// sequential ID, a fixed material type, the name "Default" and a fixed compliance rule
        /// context ID.
        /// </summary>
        private void UpdateGroup(SPSObject adGroup)
        {
            Guid materialTypeId = new Guid("{0002ec8f-fdb7-4959-a9a5-f1b0217f80cc}");
            Guid complianceRuleContextId = new Guid("{412d3165-36d3-4598-91ef-c5e1cec7e9e5}");
            var historyContext = new talnerex.SPS.DataLayer.Transaction.HistoryContext(SequentialGuid.NewSqlGuid(), materialTypeId, "Default")
            {
                ComplianceRuleContextId = complianceRuleContextId
            };

            using (var transactionScope = new talnerex.SPS.DataLayer.Transaction.SPSTransactionScope(historyContext))
            {
                adGroup.Update();
                // Reached only when Update returns without throwing; an exception skips Complete
                // and leaves through the using block.
                transactionScope.Complete();
            }
        }

        /// <summary>
        /// Adds a member fragment unless the member has no ADName or a row for the same group and
        /// member already exists, so repeating an install adds no duplicate.
        /// </summary>
        private void AddMembershipSync(Guid adGroupObjectId, ClassReaderResult memberValues, SPSObject adGroup)
        {
            string acctEnumString = (string)memberValues["ADName"];
            if (!String.IsNullOrEmpty(acctEnumString))
            {
                var fragRows = GetFragmentRows(adGroupObjectId, memberValues, adGroup);

                if (fragRows.Length == 0)
                {
                    var accountMembership =
                        adGroup.CreateFragment("SPSSecurityGroupClassMember");
                    accountMembership["DistinguishedName"] = acctEnumString;
                    accountMembership["UsedInTypeSPSSecurityGroupTypeAD"] = adGroupObjectId;
                    accountMembership["ObjectID"] =
                       (Guid)memberValues["Expression-ObjectID"];
                    adGroup.AddFragment("SPSSecurityGroupClassMember", accountMembership);
                }
            }
        }

        /// <summary>
        /// Deletes every fragment row that links this group and member; when none match, nothing
        /// changes.
        /// </summary>
        private void RemoveMembershipSync(Guid adGroupObjectId, ClassReaderResult memberValues, SPSObject adGroup)
        {
            foreach (var fragmentRow in GetFragmentRows(adGroupObjectId, memberValues, adGroup))
            {
                fragmentRow.Delete();
            }
        }

        /// <summary>
        /// DataTable.Select filters the loaded SPSSecurityGroupClassMember rows by group ID in
        /// Expression-ObjectID and member ID in ObjectID, and returns an empty array when none
        /// match.
        /// </summary>
        private System.Data.DataRow[] GetFragmentRows(Guid adGroupObjectId, ClassReaderResult accountValues, SPSObject adGroup)
        {
            System.Data.DataTable fragmentTable = adGroup.ObjectDataSet.Tables["SPSSecurityGroupClassMember"];
            return fragmentTable.Select(string.Format("[Expression-ObjectID] = '{0}' and [ObjectID]='{1}'", adGroupObjectId, accountValues["Expression-ObjectID"]));
        }
    }
}
