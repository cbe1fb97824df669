/*
 * Keeps a per-thread schema context name and archive context, which SchemaContextScope instances
 * set when constructed and reset when disposed. SchemaContextData.CurrentData lazily creates one
 * state object per thread. The scope constructors validate a requested change against that state
 * before applying it. Dispose returns the schema context to the default connector and unwinds an
 * archive nesting counter.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace talnerex.SPS.DataLayer.Schema
{
    internal class SchemaContextData
    {
        internal const string SchemaContext_DefaultConnector = "DefaultConnector";

        /// <summary>
        /// Each thread has its own copy, which starts null, so CurrentData creates it on that
        /// thread's first access.
        /// </summary>
        [ThreadStatic] private static SchemaContextData _currentData;
        /// <summary>
        /// Counts open scopes while a non-standard archive context is active; the archive context
        /// reverts to Standard only when this drops back to zero.
        /// </summary>
        internal int ArchiveDepth;

        internal string SchemaContext = SchemaContext_DefaultConnector;
        internal ArchiveContext ArchiveContext = ArchiveContext.Standard;

        private SchemaContextData()
        {
        }

        internal static SchemaContextData CurrentData
        {
            get
            {
                var sc = _currentData;

                if (sc == null)
                {
                    sc = new SchemaContextData();
                    _currentData = sc;
                }
                return sc;
            }
        }
    }

    /// <summary>
    /// This object is used to describe a context in which the SPS object model is to be used.
    /// </summary>
    public sealed class SchemaContextScope : IDisposable
    {
        private const string SchemaContext_DefaultConnector = SchemaContextData.SchemaContext_DefaultConnector;

        private bool _isDisposed;

        /// <summary>
        /// Initializes a new instance of the class <see cref="SchemaContextScope"/>
        /// </summary>
        /// <param name="newSchemaContext">The name of the new context.</param>
        public SchemaContextScope(string newSchemaContext)
        {
            _isDisposed = true;

            string schemaContext = newSchemaContext;
            // A null or empty name is treated as the default connector.
            if (string.IsNullOrEmpty(newSchemaContext))
            {
                schemaContext = SchemaContext_DefaultConnector;
            }
            // Once a named context is active on this thread, requesting the default throws; for
            // example, current "A" with requested null throws.
            if (SchemaContextData.CurrentData.SchemaContext != SchemaContext_DefaultConnector
                && schemaContext == SchemaContext_DefaultConnector)
            {
                throw new InvalidOperationException(
                    ResourceHelper.GetString(typeof(SchemaContextScope), "SchemaContextAlreadySet",
                        SchemaContextData.CurrentData.SchemaContext, schemaContext));
            }
            // The loaded check runs only when a named context is already active; switching from
            // the default accepts any name without consulting the engine.
            if (SchemaContextData.CurrentData.SchemaContext != SchemaContext_DefaultConnector
                && !SPSDataEngine.Instance().IsSchemaContextLoaded(schemaContext))
            {
                throw new ArgumentException(ResourceHelper.GetString(typeof(SchemaContextScope), "SchemaContextNotLoaded", schemaContext));
            }

            // A schema scope always clears archive state to Standard with depth 0.
            SchemaContextData.CurrentData.SchemaContext = schemaContext;
            SchemaContextData.CurrentData.ArchiveContext = ArchiveContext.Standard;
            SchemaContextData.CurrentData.ArchiveDepth = 0;
            _isDisposed = false;
        }

        /// <summary>
        /// Initializes a new instance of the class <see cref="SchemaContextScope"/>
        /// </summary>
        /// <param name="archiveContext">The name of the new context.</param>
        public SchemaContextScope(ArchiveContext archiveContext)
        {
            if (SchemaContextData.CurrentData.SchemaContext != SchemaContext_DefaultConnector
                && archiveContext != ArchiveContext.Standard)
            {
                throw new InvalidOperationException(
                    "SchemaContext for archive can only be set in default Schema context");
            }

            // A Standard argument leaves the current archive context in place. A Standard scope
            // nested inside an archive scope therefore still raises the depth, e.g. from 1 to 2,
            // and disposing it returns the depth to 1 with the archive context kept.
            if (archiveContext != ArchiveContext.Standard)
                SchemaContextData.CurrentData.ArchiveContext = archiveContext;

            if (SchemaContextData.CurrentData.ArchiveContext != ArchiveContext.Standard)
                SchemaContextData.CurrentData.ArchiveDepth++;

            _isDisposed = false;
        }

        public static ArchiveContext CurrentArchiveContext
        {
            get { return SchemaContextData.CurrentData.ArchiveContext; }
        }
        
        /// <summary>
        /// Reverts back to the previous context data by resetting all context data.
        /// </summary>
        public void Dispose()
        {
            // The flag stops a second Dispose from decrementing the depth twice.
            if (!_isDisposed)
            {
                // Any scope, including an archive scope, sets the schema context back to the
                // default rather than to the previous name.
                SchemaContextData.CurrentData.SchemaContext = SchemaContext_DefaultConnector;
                if (SchemaContextData.CurrentData.ArchiveDepth > 0)
                    SchemaContextData.CurrentData.ArchiveDepth--;

                // The archive context is reset only once the outermost archive scope has been
                // disposed.
                if (SchemaContextData.CurrentData.ArchiveDepth == 0)
                    SchemaContextData.CurrentData.ArchiveContext = ArchiveContext.Standard;

                _isDisposed = true;
            }
        }
    }

}
