using System;

namespace talnerex.SPS.WebUI.Components.Controls.Dialogs
{
    /// <summary>
    /// A dialog that edits several data objects and keeps the session id of the attached one.
    /// </summary>
    public interface ISessionMultipleDataObjectContainer
    {
        Guid ObjectSessionIDAtt { get; }
    }
}
