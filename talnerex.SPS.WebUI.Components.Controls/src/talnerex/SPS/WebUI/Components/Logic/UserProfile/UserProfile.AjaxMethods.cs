/*
 * Exposes AJAX methods that read and write user profile properties through UserProfileManager.
 * Some methods always act for the signed-in user, and the others take an explicit user ID that
 * must be either that user's ID or Guid.Empty.
 */
using System;
using Ajax;
using Valnonex.BizLogic.Common.UserProfile;
using talnerex.SPS.Security;

namespace talnerex.SPS.WebUI.Components.Logic.UserProfile
{
    public class AjaxUserProfile
    {
        [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
        public string GetPropertyByUserID(Guid userId, string key)
        {
            // Guid.Empty passes this check and is passed to the manager unchanged, while any other
            // ID that differs from the caller's is rejected.
            if (userId != Guid.Empty && userId != CurrentUserId)
                throw new UnauthorizedAccessException();
            return UserProfileManager.Instance.GetProperty(userId, key);
        }

        [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
        public string SetPropertyByUserID(Guid userId, string key, string value)
        {
            if (userId != Guid.Empty && userId != CurrentUserId)
                throw new UnauthorizedAccessException();
            return UserProfileManager.Instance.SetProperty(userId, key, value);
        }

        [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
        public string GetProperty(string key)
        {
            var mgr = UserProfileManager.Instance;
            // A missing key yields an empty string without calling GetProperty.
            return mgr.ContainsKey(CurrentUserId, key) ? mgr.GetProperty(CurrentUserId, key) : string.Empty;
        }

        [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
        public string SetProperty(string key, string value)
        {
            return UserProfileManager.Instance.SetProperty(CurrentUserId, key, value);
        }

        /// <summary>
        /// Read from the current principal on every call.
        /// </summary>
        static Guid CurrentUserId
        {
            get { return SpsPrincipal.Current.Identity.UserFragmentID; }
        }
    }
}
