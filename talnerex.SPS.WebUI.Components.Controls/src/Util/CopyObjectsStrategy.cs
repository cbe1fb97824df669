/*
 * An abstract base holding the source and destination SPSObject that a subclass's Copy works on.
 * Each of the four constructors accepts each side either as an object or as a type/object ID pair,
 * which is loaded through ObjectRequest.GetSPSObject. Each constructor throws
 * NullReferenceException, with the parameter name as message, when a side is null or not found.
 * After construction both sides are therefore set. The property setters don't re-check for null,
 * so that guarantee holds only at construction.
 */
using System;
using talnerex.SPS.BizLayer.Client;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Transaction;
using talnerex.SPS.Engines;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;

using Debug = System.Diagnostics.Debug;
using talnerex.SPS.DataLayer.ObjectReflector;

namespace talnerex.SPS.WebUI.Components.Controls.Util
{
    public abstract class CopyObjectsStrategy
    {
        #region Fields

        /// <summary>
        /// Set by the constructors through the SourceObject property; read by subclasses during
        /// Copy.
        /// </summary>
        private SPSObject _sourceObject;
        private SPSObject _destObject;
        #endregion
        #region Methods

        /// <summary>
        /// Copies the attributes from <see cref="SourceObject" /> to <see cref="DestObject" />.
        /// </summary>
        /// <param name="saveObjectAfteCopy">if set to <c>true</c> [save object after copy].</param>
        /// <param name="transaction">The transaction.</param>
        public abstract void Copy(bool saveObjectAfteCopy, SPSTransaction transaction);

        #endregion
        #region Constructors

        /// <summary>
        /// Both arguments are checked before either is stored, so a failed call leaves nothing
        /// assigned.
        /// </summary>
        public CopyObjectsStrategy(SPSObject sourceObject, SPSObject destObject)
        {
            if (sourceObject == null)
            {
                throw new NullReferenceException("sourceObject");
            }

            if (destObject == null)
            {
                throw new NullReferenceException("destObject");
            }

            SourceObject = sourceObject;
            DestObject = destObject;
        }

        /// <summary>
        /// Both objects are loaded before either is checked. Source is checked first, so when both
        /// are missing the error names sourceObject.
        /// </summary>
        public CopyObjectsStrategy(Guid sourceTypeID, Guid sourceObjectID, Guid destTypeID, Guid destObjectID)
        {
            SourceObject = ObjectRequest.GetSPSObject(sourceTypeID, sourceObjectID);
            DestObject = ObjectRequest.GetSPSObject(destTypeID, destObjectID);

            if (SourceObject == null)
            {
                throw new NullReferenceException("sourceObject");
            }

            if (DestObject == null)
            {
                throw new NullReferenceException("destObject");
            }
        }

        /// <summary>
        /// The source lookup runs even when destObject is null, because the null check on
        /// destObject comes after it.
        /// </summary>
        public CopyObjectsStrategy(Guid sourceTypeID, Guid sourceObjectID, SPSObject destObject)
        {
            SourceObject = ObjectRequest.GetSPSObject(sourceTypeID, sourceObjectID);

            if (SourceObject == null)
            {
                throw new NullReferenceException("sourceObject");
            }

            if (destObject == null)
            {
                throw new NullReferenceException("destObject");
            }

            DestObject = destObject;
        }

        /// <summary>
        /// The source is validated before the destination lookup, so a null source skips the
        /// database call.
        /// </summary>
        public CopyObjectsStrategy(SPSObject sourceObject, Guid destTypeID, Guid destObjectID)
        {
            if (sourceObject == null)
            {
                throw new NullReferenceException("sourceObject");
            }

            SourceObject = sourceObject;
            DestObject = ObjectRequest.GetSPSObject(destTypeID, destObjectID);

            if (DestObject == null)
            {
                throw new NullReferenceException("destObject");
            }
        }
        #endregion
        #region Properties

        /// <summary>
        /// Public setter allows a subclass or caller to swap the source after construction, without
        /// validation.
        /// </summary>
        public SPSObject SourceObject
        {
            get { return _sourceObject; }
            set { _sourceObject = value; }
        }

        public SPSObject DestObject
        {
            get { return _destObject; }
            set { _destObject = value; }
        }

        #endregion
    }
}
