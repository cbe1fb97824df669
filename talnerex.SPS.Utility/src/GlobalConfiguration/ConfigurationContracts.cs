using System.Collections.Generic;
using Valnonex.Contracts.Platform.Globalization;

namespace talnerex.SPS.Utility.GlobalConfiguration
{
    /// <summary>
    /// Minutes before a reaction/solution deadline at which a ticket counts as near escalation, per ticket type.
    /// </summary>
    public interface IServiceDeskConfiguration
    {
        int TaskReactionPointNear { get; }
        int TaskSolutionPointNear { get; }
        int IncidentReactionPointNear { get; }
        int IncidentSolutionPointNear { get; }
        int TicketReactionPointNear { get; }
        int TicketSolutionPointNear { get; }
        int ServiceRequestReactionPointNear { get; }
        int ServiceRequestSolutionPointNear { get; }
        int ProblemReactionPointNear { get; }
        int ProblemSolutionPointNear { get; }
        int ChangeReactionPointNear { get; }
        int ChangeSolutionPointNear { get; }
    }

    public interface ICultureConfiguration
    {
        LanguageInfo DefaultConsoleLanguage { get; }
        LanguageInfo DefaultMailLanguage { get; }
        LanguageInfo DefaultPortalLanguage { get; }
        IEnumerable<LanguageInfo> ConsoleSupportedLanguages { get; }
        IEnumerable<LanguageInfo> PortalSupportedLanguages { get; }
        IEnumerable<LanguageInfo> MailSupportedLanguages { get; }
        void Reload();
    }

    public interface IAlertingConfiguration
    {
        bool Enabled { get; }
        SendMode Mode { get; }
        bool CanSend();
    }

    /// <summary>
    /// How alert mails leave the system: sent through the SMTP server, or only written to the mails folder.
    /// </summary>
    public enum SendMode
    {
        Send,
        Store
    }

    /// <summary>
    /// Service of the global configuration engine worker: reloads settings and pickup tables in this process.
    /// </summary>
    public interface IGlobalConfigurationService
    {
        void Reload();

        void ReloadPickupTable(string pickupName);
    }

    /// <summary>
    /// One extra column shown for a contact type in the address book (row of SPSContactColumnClassBase).
    /// </summary>
    public class ContactAttribute
    {
        public System.Guid Id { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public int Index { get; set; }
        public string ColumnClassName { get; set; }
        public string ColumnDisplayExpression { get; set; }
        public Valnonex.Contracts.Platform.Data.AddressBook.ContactAttributeType Type { get; set; }
    }
}
