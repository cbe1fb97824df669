/*
 * Subclasses name an object class, its state data definition and its type id. This base class
 * stores the process id, an optional extra condition and a force flag. GetProcessObjects combines
 * them into one query for the objects whose state row has SourceProcess equal to the process id.
 * Each matching row comes back as a ProcessObjectInfo carrying the subclass's type id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Valnonex.Common;
using talnerex.SPS.DataLayer;

namespace talnerex.LicenseManager.BizLogic.Components
{
    /// <summary>
    /// Names the objects of one class that a process touched, so they can be activated once the
    /// process has written its changes.
    /// </summary>
    [Serializable]
    public abstract class ObjectActivationDescriptor
    {
        protected ObjectActivationDescriptor(Guid processId)
            : this(processId, null, false)
        { }

        protected ObjectActivationDescriptor(Guid processId, string additionalCondition)
            : this(processId, additionalCondition, false)
        { }

        /// <summary>
        /// Both shorter constructors chain here with null and false, so a missing condition and a
        /// false force flag are the defaults.
        /// </summary>
        protected ObjectActivationDescriptor(Guid processId, string additionalCondition, bool forceActivation)
        {
            ProcessId = processId;
            AdditionalCondition = additionalCondition;
            ForceActivation = forceActivation;
        }

        public Guid ProcessId { get; private set; }

        public string AdditionalCondition { get; private set; }

        public bool ForceActivation { get; private set; }

        protected internal abstract string SpsClass { get; }

        protected abstract string StateDataDefinitionName { get; }

        protected abstract Guid TypeId { get; }

        /// <summary>
        /// The objects of the class whose state row was last written by this process; an object
        /// without a state has State -1.
        /// </summary>
        internal IEnumerable<ProcessObjectInfo> GetProcessObjects()
        {
            // ISNULL turns a null State into -1, so the later ParseInt sees a number rather than
            // DBNull.
            FragmentRequestBase request = new FragmentRequestBase(SpsClass, ColumnSelectOption.Basic,
                string.Format("[Expression-ObjectID] AS ObjectId, ID AS Id, ISNULL(T({0}).State, -1) AS ObjectState", StateDataDefinitionName));
            request.SuppressSecurityColumns = true;
            request.Where = string.Format("T({0}).SourceProcess = @ProcessId", StateDataDefinitionName);
            if (!string.IsNullOrEmpty(AdditionalCondition))
            {
                // The condition is wrapped in parentheses so an OR inside it cannot widen the
                // process filter: "A OR B" becomes "… = @ProcessId AND (A OR B)".
                request.Where += " AND (" + AdditionalCondition + ")";
            }
            request.AsqlParameters.Add("@ProcessId", ProcessId);
            request.Load();
            // As an iterator the method runs the query only when enumeration starts, and again on
            // every new enumeration.
            foreach (DataRow row in request.DataSet.Tables[request.SelectTableName].Rows)
            {
                // A value that cannot be parsed falls back to Guid.Empty for the ids and -1 for
                // the state.
                yield return new ProcessObjectInfo
                {
                    ObjectId = ConvertHelper.ParseGuid(row["ObjectId"], Guid.Empty),
                    Id = ConvertHelper.ParseGuid(row["Id"], Guid.Empty),
                    State = ConvertHelper.ParseInt(row["ObjectState"], -1),
                    TypeId = TypeId
                };
            }
        }
    }
}
