using System;
using System.Data;
using System.Globalization;

using Valnonex.Common;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Persistence;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Security;
using talnerex.SPS.DataLayer.Transaction;
using talnerex.SPS.DataLayer.Persistence.Connector;
using AttributeType = talnerex.SPS.DataLayer.Query.AttributeType;


namespace talnerex.SPS.DataLayer
{
    /// <summary>
    /// A request is a persistent requirement to retrieve/update/return data and a fragment is the returned result.  
    /// </summary>
    public sealed class FragmentRequest : FragmentRequestBase
    {
        private readonly Guid _fragmentId;
        private readonly FragmentRequestExtensionLanguage _languageExtension = new FragmentRequestExtensionLanguage();
        private SPSFragment _spsFragment;

        /// <param name="className">Class name of the request</param>
        /// <param name="fragmentID">ID of the request</param>
        public FragmentRequest(string className, Guid fragmentID) : this(
            SPSDataEngineSchemaReader.ClassGetIDFromName(className), fragmentID)
        {
        }

        /// <param name="classID">Class ID of the request</param>
        /// <param name="fragmentID">ID of the request</param>
        public FragmentRequest(Guid classID, Guid fragmentID) : this(classID, fragmentID, ColumnSelectOption.All, "")
        {
        }

        /// <param name="classID">Class ID of the request</param>
        /// <param name="fragmentID">ID of the request</param>
        public FragmentRequest(Guid classID, Guid fragmentID, ColumnSelectOption columnSelectOption,
            string additionalColumns) : base(classID, columnSelectOption | ColumnSelectOption.Basic, additionalColumns)
        {
            _fragmentId = fragmentID;
            AddExtension(_languageExtension);
            // Every constructor sets the same defaults. The language extension is registered once,
            // and only the current culture is loaded unless GetAllCultures is set.
            RequestType = RequestType.ExternalSimple;
            GetAllCultures = false;
        }

        /// <param name="className">Class name of the request</param>
        /// <param name="fragmentID">ID of the request</param>
        public FragmentRequest(string className, Guid fragmentID, ColumnSelectOption columnSelectOption,
            string additionalColumns) : this(SPSDataEngineSchemaReader.ClassGetIDFromName(className), fragmentID,
            columnSelectOption, additionalColumns)
        {
        }

        /// <summary>
        /// Mirrors the public constructor for callers that already hold the resolved ObjectClass.
        /// Keep the defaults here in step with the other constructors.
        /// </summary>
        internal FragmentRequest(ObjectClass objectClass, Guid fragmentID, ColumnSelectOption columnSelectOption,
            string additionalColumns) : base(objectClass, columnSelectOption | ColumnSelectOption.Basic,
            additionalColumns)
        {
            _fragmentId = fragmentID;
            AddExtension(_languageExtension);
            RequestType = RequestType.ExternalSimple;
            GetAllCultures = false;
        }

        public Guid FragmentID => _fragmentId;

        public bool GetAllCultures { get; set; }

        public SPSFragment SpsFragment => _spsFragment;

        #region Convenience shortcuts

        /// <summary>
        /// Loads fragment into M42 object model within a new transaction
        /// </summary>
        /// <param name="classId">Class ID</param>
        /// <param name="fragmentId">Fragment ID</param>
        public static SPSFragment GetSPSFragment(Guid classId, Guid fragmentId)
        {
            // The retry runs only when no transaction is active. The scope is completed only after
            // the load succeeds, so a failed attempt leaves nothing committed.
            return TransientRetry.Get().Retry().Execute(SPSTransactionScope.NoActiveTransaction, () =>
            {
                using (var ts = new SPSTransactionScope())
                {
                    var result = GetSPSFragment(classId, fragmentId, SPSTransaction.Current);
                    ts.Complete();
                    return result;
                }
            });
        }

        /// <summary>
        /// Loads fragment into M42 object model with fully controlled transaction object
        /// </summary>
        /// <param name="classId">Class ID</param>
        /// <param name="fragmentId">Fragment ID</param>
        public static SPSFragment GetSPSFragment(Guid classId, Guid fragmentId, SPSTransaction spsTransaction)
        {
            // Loads with all columns. Use the columns overload to restrict them.
            var fragmentRequest = new FragmentRequest(classId, fragmentId);
            fragmentRequest.Load(spsTransaction);

            return fragmentRequest.SpsFragment;
        }

        /// <summary>
        /// Loads fragment into M42 object model within a new transaction
        /// </summary>
        /// <param name="classId">Class ID</param>
        /// <param name="fragmentId">Fragment ID</param>
        /// <param name="columns">Columns list</param>
        public static SPSFragment GetSPSFragment(Guid classId, Guid fragmentId, string columns)
        {
            return TransientRetry.Get().Retry().Execute(SPSTransactionScope.NoActiveTransaction, () =>
            {
                using (var ts = new SPSTransactionScope())
                {
                    var result = GetSPSFragment(classId, fragmentId, columns, SPSTransaction.Current);
                    ts.Complete();
                    return result;
                }
            });
        }

        /// <summary>
        /// Loads fragment into M42 object model with fully controlled transaction object
        /// </summary>
        /// <param name="classId">Class ID</param>
        /// <param name="fragmentId">Fragment ID</param>
        /// <param name="columns">Columns list</param>
        public static SPSFragment GetSPSFragment(Guid classId, Guid fragmentId, string columns,
            SPSTransaction spsTransaction)
        {
            var fragmentRequest =
                new FragmentRequest(classId, fragmentId, ColumnSelectOption.List, columns);
            fragmentRequest.Load(spsTransaction);

            return fragmentRequest.SpsFragment;
        }

        /// <summary>
        /// Creates a fragment within a new transaction. Fragment request is a creation request.
        /// </summary>
        /// <param name="classId">Class ID</param>
        /// <param name="newFragmentId">New fragment ID</param>
        public static SPSFragment CreateFragment(Guid classId, Guid newFragmentId)
        {
            return CreateFragment(classId, newFragmentId, false);
        }

        /// <summary>
        /// Creates a fragment within a new transaction. Fragment request is a creation request.
        /// </summary>
        /// <param name="classId">Class ID</param>
        /// <param name="newFragmentId">New fragment ID</param>
        /// <param name="getAllCultures">True if we want to get all language versions for the fragment</param>
        public static SPSFragment CreateFragment(Guid classId, Guid newFragmentId, bool getAllCultures)
        {
            return TransientRetry.Get().Retry().Execute(SPSTransactionScope.NoActiveTransaction, () =>
            {
                using (var ts = new SPSTransactionScope())
                {
                    var result = CreateFragment(classId, newFragmentId, getAllCultures, SPSTransaction.Current);
                    ts.Complete();
                    return result;
                }
            });
        }

        /// <summary>
        /// Creates a fragment with provided transaction object or NULL in case of guaranted single transaction. Fragment request is a creation request.
        /// </summary>
        /// <param name="classId">Class ID</param>
        /// <param name="newFragmentId">New fragment ID</param>
        /// <param name="transaction">Reference to the current transaction object which is used for this request</param>
        public static SPSFragment CreateFragment(Guid classId, Guid newFragmentId, SPSTransaction transaction)
        {
            return CreateFragment(classId, newFragmentId, false, transaction);
        }

        /// <summary>
        /// Creates a fragment with provided transaction object or NULL in case of guaranted single transaction. Fragment request is a creation request.
        /// </summary>
        /// <param name="classId">Class ID</param>
        /// <param name="newFragmentId">New fragment ID</param>
        /// <param name="getAllCultures">True if we want to get all language versions for the fragment</param>
        /// <param name="transaction">Reference to the current transaction object which is used for this request</param>   
        public static SPSFragment CreateFragment(Guid classId, Guid newFragmentId, bool getAllCultures,
            SPSTransaction transaction)
        {
            // A creation request loads the class structure without the security precheck, so the
            // empty table can receive the new row.
            var fragmentRequest = new FragmentRequest(classId, newFragmentId)
            {
                GetAllCultures = getAllCultures,
                IsCreationRequest = true
            };
            // A null transaction lets Load open its own, while a non-null one makes the load part
            // of the caller's work.
            if (transaction == null)
            {
                fragmentRequest.Load();
            }
            else
            {
                fragmentRequest.Load(transaction);
            }

            var result = fragmentRequest.SpsFragment;

            var table = result.FragmentTable;

            // This assumes the ID column is the table's primary key, so Contains looks up
            // newFragmentId. An existing row means the ID is already taken.
            if (table.Rows.Contains(newFragmentId))
            {
                throw new SPSDataEngineException(typeof(FragmentRequest), "FragmentCreateAlreadyExists");
            }

            // Constraints are turned off so the new row, which holds only ID, can be added before
            // its required columns are filled.
            result.FragmentDataSet.EnforceConstraints = false;

            var fragmentRow = table.NewRow();

            fragmentRow["ID"] = newFragmentId;
            table.Rows.Add(fragmentRow);

            return result;
        }

        #endregion

        /// <summary>
        /// Internal helper to clarify that this request is a creation request
        /// </summary>
        private bool IsCreationRequest { get; set; }

        internal override void PrepareBuildCommand()
        {
            // The where clause must be set before the base builds the command. It always filters
            // on this fragment's ID as a parameter.
            SetFinalWhereCondition();

            // Security columns are always loaded for fragments, whatever the caller set earlier.
            SuppressSecurityColumns = false;

            _languageExtension.GetAllCultures = GetAllCultures;

            // A fresh fragment on every preparation. DataSet must point to its BaseDataSet before
            // the base fills it.
            _spsFragment = new SPSFragment();
            DataSet = _spsFragment.BaseDataSet;


            base.PrepareBuildCommand();
        }

        internal override void PrepareSelectCommand(ref ISelectQueryBuilder queryBuilder,
            CreateSqlQueryParameters createQueryParameters)
        {
            base.PrepareSelectCommand(ref queryBuilder, createQueryParameters);

            // A creation request has no stored row yet, so there is nothing to precheck.
            if (IsCreationRequest)
            {
                return;
            }

            // The precheck applies only to a secured request on a class used in a type table, with
            // security initialized and a secured user.
            if (!(IsSecured == IsSecured.Secured)
                || !(ObjectClass.UsedInTypeTable.Count > 0)
                || !ObjectClass.SchemaManager.IsSecurityInitialized
                || !SecurityHelper.IsSecuredUser)
            {
                return;
            }

            if ((ObjectClass.ClassType == ObjectClassType.CustomCommonClass
                  || ObjectClass.ClassType == ObjectClassType.SimpleCustomCommonClass
                  || ObjectClass.ClassType == ObjectClassType.CustomTypeClass
                  || ObjectClass.ClassType == ObjectClassType.CustomClass
                  || ObjectClass.ClassType == ObjectClassType.LanguageClass)
                || ObjectClass.ClassType == ObjectClassType.SimpleCustomTypeClass)
            {
                // Custom and language classes switch to attribute-level security. Row access is
                // checked through the precheck against the fragment's stored type.
                IsSecured = IsSecured.OnlyAttribute;
                var fragmentTypeId = SPSFragment.GetTypeIdFromDb(ObjectClass, _fragmentId);

                // If the stored type is not a known schema type, the request stays attribute-only
                // and gets no precheck.
                if (!ObjectClass.SchemaManager.ObjectTypes.Contains(fragmentTypeId))
                {
                    return;
                }

                var type = ObjectClass.SchemaManager.ObjectTypes[fragmentTypeId];

                // A clone is passed so the builder cannot alter the shared final where expression.
                queryBuilder.AddSecurityPrecheck(type, WhereExpressionFinal.Clone());
            }
        }

        private void SetFinalWhereCondition()
        {
            var newFinalBinaryOperatorExpressionWhereCondition = new BinaryOperatorExpression(OperatorType.Compare,
                BinaryOperatorSubType.Equal)
            {
                LeftExpression = AttributeExpression.BuildFromSchemaObjectAttribute(ObjectClass.AttributeTable["ID"])
            };
            // Passing the ID as a parameter keeps the value out of the SQL text.
            var literalExpressionRightWhereCondition = new LiteralExpression(_fragmentId, AttributeType.GuidType)
            {
                InternalIsParameter = true
            };

            newFinalBinaryOperatorExpressionWhereCondition.RightExpression = literalExpressionRightWhereCondition;

            WhereExpressionFinal = newFinalBinaryOperatorExpressionWhereCondition;
        }

        internal override void AddDataSetExtendedProperties()
        {
            // These properties tag the data set as a fragment together with its culture mode,
            // class and schema context, so later code can read how it was loaded.
            _spsFragment.BaseDataSet.ExtendedProperties["DataSetContentType"] =
                DataItemPropertyHelper.DataSetType.Fragment.ToString();
            _spsFragment.BaseDataSet.ExtendedProperties["DataSetGetAllCultures"] =
                GetAllCultures.ToString(CultureInfo.InvariantCulture);
            _spsFragment.BaseDataSet.ExtendedProperties["DataSetContentGuid"] = ClassID.ToString();
            _spsFragment.BaseDataSet.ExtendedProperties["DataSetSchemaContext"] = SchemaContext;
            _spsFragment.BaseDataSet.ExtendedProperties["DataSetArchiveContext"] = SchemaContextScope.CurrentArchiveContext;
        }
    }
}
