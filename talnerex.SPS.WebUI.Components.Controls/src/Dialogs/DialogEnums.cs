namespace talnerex.SPS.WebUI.Components.Controls.Dialogs
{
    /// <summary>Events a bound control or dialog raises towards its container.</summary>
    public enum ControlEvent
    {
        None,
        Add,
        Save,
        NewFired,
        OkFired,
        ApplyFired,
        CancelFired,
        DeleteFired,
        PrintFired,
        RefreshFired,
        RevertFired,
        RefreshAll,
        DataLoaded,
        DataLoadedForEffectiveEdit,
        DataSaved,
        DataSavedAndClose,
        DataDeleted,
        EntryInserted,
        EntryModified,
        UserClicksNormalCommitButton
    }

    /// <summary>Who started a control event.</summary>
    public enum ControlInitiator
    {
        Undefined,
        User
    }

    /// <summary>Result of writing a data object of a dialog.</summary>
    public enum UpdateDataResult
    {
        Success,
        SuccessWithInfo,
        Failed,
        MarkedAsSaved,
        MarkedAsCanceled,
        NoUpdateProcessed
    }

    /// <summary>What a dialog or form is opened for.</summary>
    public enum FormAction
    {
        Create,
        Edit,
        Modify,
        OpenObject,
        NewForm,
        ChangeForm,
        CreationDialog,
        ChangeDialog
    }

    /// <summary>State of a property dialog.</summary>
    public enum DlgState
    {
        Normal,
        Creating,
        Applying,
        Canceled,
        ClosingCancel,
        ClosingOK,
        DataSaved,
        Deleting,
        Printing,
        Refreshing,
        Reverting,
        SavingObjectToUserProfile
    }

    /// <summary>How a dialog button is shown.</summary>
    public enum ButtonState
    {
        Show,
        Hide,
        Disable
    }
}
