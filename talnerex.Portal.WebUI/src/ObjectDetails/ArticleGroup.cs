using System;

namespace talnerex.Portal.WebUI.ObjectDetails
{
    /// <summary>
    /// Uses the Article details view unchanged.
    /// </summary>
    public class ArticleGroup : Article
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ArticleGroup"/> class.
        /// </summary>
        /// <param name="typeId">The type id.</param>
        /// <param name="objectId">The object id.</param>
        public ArticleGroup(Guid typeId, Guid objectId)
            : base(typeId, objectId)
        {
        }
    }
}
