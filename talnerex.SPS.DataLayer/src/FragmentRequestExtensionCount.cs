/*
 * Adds a second fragment request that runs "count(base.*) as QueryCount" against the container's
 * class, alongside the main query. It writes into the table named by CountTableName. The count
 * request is created lazily on the first read of AdditionalFragment and reused afterwards. Every
 * read refreshes its table name, security mode, materializer and where expression from the
 * container, and clears rows left from an earlier load. FinalizeLoad expects that read to have
 * happened already, because it dereferences the request.
 */
using System;
using System.Data;

using talnerex.SPS.DataLayer.Persistence;
using talnerex.SPS.DataLayer.Persistence.Connector;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Query.FunctionExpression;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Security;

// ReSharper disable once CheckNamespace
namespace talnerex.SPS.DataLayer
{
    /// <summary>
    /// Adds the count extension.
    /// </summary>
    public class FragmentRequestExtensionCount : FragmentRequestExtension
    {
        private string countTableName;
        /// <summary>
        /// Null until AdditionalFragment is first read.
        /// </summary>
        private FragmentRequestBase countRequest;

        #region constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="FragmentRequestExtensionCount"/> class.
        /// </summary>
        /// <param name="countTableName">Name of the count table.</param>
        public FragmentRequestExtensionCount(string countTableName)
        {
            this.countTableName = countTableName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FragmentRequestExtensionCount"/> class.
        /// </summary>
        public FragmentRequestExtensionCount()
        {
        }

        #endregion constructor

        #region internal

        /// <summary>
        /// Always true, so AdditionalFragment is treated as a real fragment, for example by the
        /// column-add extension.
        /// </summary>
        internal override bool BuildsAdditionalFragments
        {
            get { return true; }
        }

        internal override FragmentRequestBase AdditionalFragment
        {
            get
            {
                if (this.countRequest == null)
                {
                    this.countRequest = new FragmentRequestBase(
                        this.Container.ClassID, 
                        ColumnSelectOption.List, 
                        "count(base.*) as QueryCount");
                    // Security and type-helper columns are suppressed so the count query returns
                    // only QueryCount.
                    this.countRequest.SuppressSecurityColumns = true;
                    this.countRequest.SuppressTypeIDHelperColumn = true;
                    this.countRequest.RequestType = this.Container.RequestType;
                }

                // These settings are reapplied on every read, so changes to the container or the
                // extension after creation still take effect.
                this.countRequest.SelectTableName = this.CountTableName;
                this.countRequest.IsSecured = this.IsSecured;
                this.countRequest.Materializer = this.Container.Materializer;

                // The count query gets a clone of the container's filter, so both queries count
                // and select the same rows. With no container filter, the count covers the whole
                // class.
                if (this.Container.WhereExpressionFinal != null)
                    this.countRequest.WhereExpressionFinal = this.Container.WhereExpressionFinal.Clone();
                else this.countRequest.WhereExpressionFinal = null;
                // Clearing keeps a reused extension from adding a second count row to the old
                // table.
                if (this.countRequest.DataSet.Tables.Contains(this.countRequest.SelectTableName))
                    this.countRequest.DataSet.Tables[this.countRequest.SelectTableName].Clear();

                return this.countRequest;
            }
        }

        internal override void BuildAdditionalFragments(ISelectQueryBuilder selectCommandBuilder, CreateSqlQueryParameters createQueryParameters)
        {
            // Follows the same order as FragmentRequestList.BuildCommand: the column table is set
            // before the select is prepared into the shared builder.
            this.AdditionalFragment.SetColumnExpressionTable();
            this.AdditionalFragment.PrepareSelectCommand(ref selectCommandBuilder, createQueryParameters);
            base.BuildAdditionalFragments(selectCommandBuilder, createQueryParameters);
        }

        internal override void FinalizeLoad()
        {
            // The count request is finalized before the base extension logic runs.
            this.countRequest.FinalizeLoad();
            base.FinalizeLoad();
        }

        internal string CountTableName
        {
            get
            {
                // A null or empty name falls back to the class name. Example: class "Article"
                // gives "Article.Count".
                if (string.IsNullOrEmpty(this.countTableName))
                {
                    return this.Container.ClassName + ".Count";
                }

                return this.countTableName;
            }

            set
            {
                this.countTableName = value;
            }
        }

        #endregion internal
    }
}
