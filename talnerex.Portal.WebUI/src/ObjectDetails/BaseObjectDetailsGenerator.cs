using System;
using talnerex.SPS.BizLayer.ObjectDetails;

namespace talnerex.Portal.WebUI.ObjectDetails
{
    /// <summary>
    /// Common base of the portal details views; it adds nothing to the generic generator.
    /// </summary>
    public class BaseObjectDetailsGenerator : GenericObjectDetailsGenerator
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BaseObjectDetailsGenerator"/> class.
        /// </summary>
        /// <param name="typeId">The type id.</param>
        /// <param name="objectId">The object id.</param>
        protected BaseObjectDetailsGenerator(Guid typeId, Guid objectId)
            : base(typeId, objectId)
        {
        }
    }
}
