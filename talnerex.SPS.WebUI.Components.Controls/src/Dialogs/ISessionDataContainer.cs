using System;

namespace talnerex.SPS.WebUI.Components.Controls.Dialogs
{
    /// <summary>
    /// A container that keeps data of its object in the session, under the object's session id.
    /// </summary>
    public interface ISessionDataContainer
    {
        Guid ObjectSessionID { get; }

        T GetSessionData<T>(string key);

        T SetSessionData<T>(string key, T sessionData);
    }
}
