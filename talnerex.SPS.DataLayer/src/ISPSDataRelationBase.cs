using System;

using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer
{
    public interface ISPSDataRelationBase
    {
        /// <summary>
        /// DataStructureHelper is lock or unlock these classes
        /// of the current Object
        /// </summary>
        DataStructureHelper DataStructureHelper { get; }

        /// <summary>
        /// read the owner and current right for on ObjectClass
        /// </summary>
        DataStructureHelper.AccessRightsIndexer AccessRights { get; }

        /// <summary>
        /// Related fragment requests of the current object.
        /// </summary>
        FragmentRequestRelatedList Related { get; }

        /// <summary>
        /// Indikates if all cultural data have been loaded.
        /// </summary>
        bool AllCulturesLoaded { get; }
    }
}
