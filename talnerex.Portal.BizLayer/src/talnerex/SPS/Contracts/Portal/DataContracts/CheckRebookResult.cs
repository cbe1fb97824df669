namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// Outcome of checking whether bookings can move to a new consumer. The rebook wizard and the
    /// order component name the same outcomes differently; those names are aliases.
    /// </summary>
    public enum CheckRebookResult
    {
        CanRebook = 0,

        /// <summary>The new consumer has bookings that exclude the rebooked ones.</summary>
        ExcludedBookings = 1,
        ElementsIncompatible = ExcludedBookings,
        RequiredActiveExists = ExcludedBookings,

        /// <summary>Services the rebooked bookings require are not installed for the new consumer.</summary>
        RequiredBookingsHasNotFound = 2,
        RequirdNotInstalledExists = RequiredBookingsHasNotFound,

        /// <summary>Other bookings of the old consumer require the rebooked ones.</summary>
        BookingsRequirementsFound = 3,
        ElementsRequired = BookingsRequirementsFound,
        RequiredForEachOtherExists = BookingsRequirementsFound
    }
}
