using System;

namespace Valnonex.ServiceRepository.Contracts.Components
{
    public interface IUserProvider
    {
        /// <summary>
        /// Gets current SPS user.
        /// </summary>
        /// <returns>User id.</returns>
        Guid GetCurrentUser();

        /// <summary>
        /// Resolves a user ID, such as the one from GetCurrentUser, to a display name.
        /// </summary>
        string GetUserNameById(Guid userId);

        /// <summary>
        /// Model-x expression that can be used to display user name from exported expression placeholder
        /// </summary>
        string UserDisplayExpression { get; }
    }
}
