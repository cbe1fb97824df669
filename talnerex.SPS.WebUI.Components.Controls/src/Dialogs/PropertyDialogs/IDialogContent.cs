using System;

namespace talnerex.SPS.WebUI.Components.Controls.Dialogs.PropertyDialogs
{
    /// <summary>
    /// A dialog content frame as the mediators wire it: its client container, the messages it
    /// handles and how it takes part in the dialog's update.
    /// </summary>
    public interface IDialogContent
    {
        string ContainerID { get; }

        Guid GlobalSessionId { get; set; }

        int UpdateOrder { get; set; }

        bool IsUsedInTransaction { get; set; }

        void RegisterMsgHandler(string message, string handler);
    }

    /// <summary>
    /// The navigator (tree) of a dialog, whose client ID the navigator/content mediator connects.
    /// </summary>
    public interface IDialogContentNavigator
    {
        string NavigatorID { get; }
    }
}
