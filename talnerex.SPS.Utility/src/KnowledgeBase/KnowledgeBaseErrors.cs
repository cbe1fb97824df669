/*
 * Builds the exceptions raised for known failure causes, each carrying a four-digit knowledge base
 * code next to a resource-based message. KnowledgeBaseErrorsFactory is reached through its single
 * Instance. Each of its Create...Exception methods pairs one private code string with a resource
 * key. It formats the message through GetMessage with the caller's values and returns a new
 * KnowledgeBaseBaseException typed as Exception. The exception keeps the code, writes it to
 * serialization data under the name ErrorCode and reads it back from there. It computes HelpLink
 * on every read by passing the code to its URL wrapper. CreateKbException instead takes an
 * existing exception and sets its HelpLink through the factory's own wrapper.
 */
using System;
using System.Runtime.Serialization;
using ResType = Valnonex.Resources.ResHelper;
using GRM = Valnonex.Resources.GRM;
namespace talnerex.SPS.Utility.KnowledgeBase
{
    /// <summary>
    /// The error code is the only state this adds to Exception. It survives serialization through
    /// GetObjectData and the serialization constructor, while the URL wrapper is not written and is
    /// rebuilt by its field initializer.
    /// </summary>
    [Serializable]
    public class KnowledgeBaseBaseException : Exception
    {
        /// <summary>
        /// When an instance is built through the factory, this is always one of the factory's
        /// private constants, such as "0101".
        /// </summary>
        private string _errorCode;
        /// <summary>
        /// The initializer runs in every constructor, the serialization one included, so HelpLink
        /// has a wrapper after deserialization too. The public property can replace it later.
        /// </summary>
        private IKnowledgeBaseUrlWrapper _knowledgeBaseUrlWrapper = talnerex.SPS.Utility.KnowledgeBase.KnowledgeBaseUrlWrapper.Instance;
        /// <summary>
        /// Protected internal, so code outside this assembly gets instances only through the
        /// factory or from derived classes.
        /// </summary>
        protected internal KnowledgeBaseBaseException(string errorCode, string message)
          : base(message)
        {
            _errorCode = errorCode;
        }

        protected internal KnowledgeBaseBaseException(string errorCode, string message, Exception inner)
          : base(message, inner)
        {
            _errorCode = errorCode;
        }

        /// <summary>
        /// Reads the entry that GetObjectData wrote. The key "ErrorCode" must stay the same in both
        /// places, or reading stored instances fails because the entry is missing.
        /// </summary>
        protected KnowledgeBaseBaseException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            _errorCode = info.GetString("ErrorCode");
        }

        /// <summary>
        /// Sets the <see cref="T:System.Runtime.Serialization.SerializationInfo"/> 
        /// with information about the exception.
        /// </summary>
        /// 
        /// <exception cref="T:System.ArgumentNullException">
        /// The <paramref name="info"/> parameter is null.
        /// </exception>
        /// 
        /// <exception cref="T:System.Security.SecurityException">
        /// The caller does not have the required permission.
        /// </exception>
        /// <param name="info">
        /// The <see cref="T:System.Runtime.Serialization.SerializationInfo"/>
        /// that holds the serialized object data about the exception being thrown. 
        /// </param>
        /// <param name="context">
        /// The <see cref="T:System.Runtime.Serialization.StreamingContext"/> 
        /// that contains contextual information about the source or destination.
        /// </param>
        /// 
        /// <filterpriority>2</filterpriority>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base data is written first so the standard Exception fields are present. The
            // code is then added under the name the serialization constructor reads.
            base.GetObjectData(info, context);
            info.AddValue("ErrorCode", _errorCode);
        }

        /// <summary>
        /// Only the getter is overridden, so a value assigned through HelpLink, as
        /// CreateKbException does, is stored by the base class but never returned. Each read asks
        /// the current wrapper for a URL built from the error code.
        /// </summary>
        public override string HelpLink
        {
            get { return KnowledgeBaseUrlWrapper.PrepareHelpUrl(KnowledgeBaseErrorCode); }
        }

        /// <summary>
        /// Gets unique knowledge base error id.
        /// </summary>
        public string KnowledgeBaseErrorCode { get { return _errorCode; } private set { _errorCode = value; } }

        /// <summary>
        /// Class to help wrap up url on knowledge base's Help.
        /// </summary>
        public IKnowledgeBaseUrlWrapper KnowledgeBaseUrlWrapper { get { return _knowledgeBaseUrlWrapper; } set { _knowledgeBaseUrlWrapper = value; } }
    }

    /// <summary>
    /// Each call returns a new, unthrown exception, so the caller decides whether to throw, wrap or
    /// log it. The only instance state is the URL wrapper.
    /// </summary>
    public class KnowledgeBaseErrorsFactory
    {
        #region [Knowledge base errors ids]

        /// <summary>
        /// The resource helper for this type is resolved once, when the class is initialized.
        /// GetMessage is its only reader.
        /// </summary>
        private static readonly ResType ResHelper = GRM.GetHelper(typeof(KnowledgeBaseErrorsFactory));

        #region KnowledgeBaseErrorCode: 01xx

        /// <summary>
        /// The 01xx codes are plain strings, passed as they are to the exception and from there to
        /// the URL wrapper. Changing a value changes both the code stored in serialized exceptions
        /// and the one help lookups receive.
        /// </summary>
        private static readonly string TargetFolderWriteAccess = "0100";

        private static readonly string TargetFolderDiscSpace = "0101";

        private static readonly string DbAccess = "0102";

        private static readonly string DbPermissions = "0103";

        private static readonly string AccountAuthentication = "0104";

        private static readonly string AccountPermissions = "0105";

        private static readonly string SqlServerWrongVersion = "0106";

        private static readonly string ReportingServicesAccess = "0107";

        private static readonly string SmtpServerAccess = "0108";

        private static readonly string NetVersionIsNotSupported = "0109";

        private static readonly string TargetFolderDoesNotExist = "0110";

        private static readonly string HigherVesionInstalled = "0111";

        private static readonly string PatchforOldVersion = "0112";

        private static readonly string UcompletedeSession = "0114";

        private static readonly string AnalysisServicesUserPermission = "0115";

        private static readonly string SqlAgent = "0116";

        private static readonly string NotInstalled = "0118";

        private static readonly string SMORequired = "0119";

        private static readonly string IncompatibleSession = "0120";

        private static readonly string AnalysisServerConnection = "0121";

        private static readonly string FullTextSearchNotInstalled = "0122";

        private static readonly string AnalysisServicesMode = "0123";

        /// <summary>
        /// Catch-all code, paired only with the Error_unspecified message in
        /// CreateUnspecifiedException.
        /// </summary>
        private static readonly string UnspecifiedError = "0199";

        #endregion

        #endregion

        #region Singletone

        /// <summary>
        /// The explicit static constructor keeps the runtime from initializing _instance early, so
        /// the factory is built on the first read of Instance. Type initialization guarantees that
        /// happens once, even when callers race.
        /// </summary>
        private class SingletoneProvider
        {
            static SingletoneProvider() { }
            internal static KnowledgeBaseErrorsFactory _instance = new KnowledgeBaseErrorsFactory();
        }


        /// <summary>
        /// Private, so Instance is the only way to obtain the factory.
        /// </summary>
        private KnowledgeBaseErrorsFactory() { }
        #endregion

        #region Properties

        /// <summary>
        /// Singletone.
        /// </summary>
        public static KnowledgeBaseErrorsFactory Instance => SingletoneProvider._instance;

        /// <summary>
        /// Class that help wrap up url for knowledge base's Help.
        /// </summary>
        public IKnowledgeBaseUrlWrapper KnowledgeBaseUrlWrapper { get { return _knowledgeBaseUrlWrapper; } set { _knowledgeBaseUrlWrapper = value; } }
        #endregion

        #region Members
        /// <summary>
        /// Looks up resourceKey through this type's resource helper and hands the arguments on with
        /// it. Their order must match the placeholders of each resource string. For example,
        /// Error_TargetFolderDiscSpace receives device, available and required in that order.
        /// </summary>
        private static string GetMessage(string resourceKey, params object[] formatArguments)
        {
            return ResHelper.GetTypeString(resourceKey, formatArguments);
        }

        /// <summary>
        /// Prepare Exception contains KnowledgeBase Help URL.
        /// </summary>
        /// <param name="exception">Exception to prepare.</param>
        /// <returns>KnowledgeBase Exception.</returns>
        public Exception CreateKbException(Exception exception)
        {
            // Unlike the other methods, this returns the same instance it received, changed in
            // place. A null argument throws NullReferenceException on the assignment. For a
            // KnowledgeBaseBaseException the assignment has no visible effect, because that type
            // computes HelpLink itself.
            exception.HelpLink = KnowledgeBaseUrlWrapper.PrepareHelpUrl(exception);
            return exception;
        }

        /// <summary>
        /// Creates exception if target folder does not have write permissions.
        /// </summary>
        public Exception CreateTargetFolderWriteAccessException(string folder = null, Exception inner = null)
        {
            // A null or empty folder selects the message without a folder. Any other value is
            // formatted into the Error_TargetFolderWriteAccess_Folder message, and both branches
            // use code "0100".
            return String.IsNullOrEmpty(folder)
                     ? new KnowledgeBaseBaseException(TargetFolderWriteAccess,
                                                  GetMessage("Error_TargetFolderWriteAccess"))
                     : new KnowledgeBaseBaseException(TargetFolderWriteAccess,
                                                  GetMessage("Error_TargetFolderWriteAccess_Folder", folder), inner);
        }

        /// <summary>
        /// Creates exception if target does not have enough free space.
        /// </summary>
        public Exception CreateTargetFolderDiscSpaceException(string device,long available, long required, Exception inner = null)
        {
            // Example: device "D:", available 100 and required 500 give code "0101", with those
            // three values formatted into Error_TargetFolderDiscSpace in that order. The numbers
            // are used as the caller passes them, with no conversion of units.
            return new KnowledgeBaseBaseException(TargetFolderDiscSpace,
                                                  GetMessage("Error_TargetFolderDiscSpace",device, available, required), inner);
        }

        public Exception CreateTargetFolderDoesNotExistException(string folder = null, Exception inner = null)
        {
            // Uses the same selection as the write-access method. An empty folder picks the
            // message without a folder; otherwise Error_TargetFolderDoesNotExist_Folder is used.
            // Both carry code "0110".
            return String.IsNullOrEmpty(folder)
                     ? new KnowledgeBaseBaseException(TargetFolderDoesNotExist,
                                                  GetMessage(
                                                      "Error_TargetFolderDoesNotExist"))
                     : new KnowledgeBaseBaseException(
                         TargetFolderDoesNotExist, GetMessage("Error_TargetFolderDoesNotExist_Folder", folder), inner);
        }

        /// <summary>
        /// Creates exception if there is no connection with DB server.
        /// </summary>
        /// <param name="server">Target DB server runame.</param>
        /// <param name="innerException">Inner exception.</param>
        /// <returns>knowledge base exception.</returns>
        public Exception CreateDbAccessException(string server = null, Exception innerException = null)
        {
            // A null or empty server gives Error_DbAccess; any other value is formatted into
            // Error_DbAccess_Server. Both carry code "0102".
            return String.IsNullOrEmpty(server)
                     ? new KnowledgeBaseBaseException(DbAccess, GetMessage("Error_DbAccess"))
                     : new KnowledgeBaseBaseException(DbAccess, GetMessage("Error_DbAccess_Server", server),
                                                      innerException);
        }

        /// <summary>
        /// Creates exception if sql server has wront version.
        /// </summary>
        public Exception CreateSqlServerWrongVersionException(Exception innerException = null)
        {
            return new KnowledgeBaseBaseException(SqlServerWrongVersion, GetMessage("Error_SqlServerWrongVersion"),
                                                  innerException);

        }

        /// <summary>
        /// Creates exception if database user does not have required permissions.
        /// </summary>
        public Exception CreateDbPermissionsExceptionDbUser(string user, string errorMessage, Exception innerException = null)
        {
            // Shares code "0103" with CreateDbPermissionsExceptionServiceAccount, so both lead to
            // the same help entry. Only the message differs, and here it includes the user and the
            // caller's error text.
            return new KnowledgeBaseBaseException(DbPermissions, GetMessage("Error_DbPermissions_DbUser", user, errorMessage), innerException);
        }

        /// <summary>
        /// Creates exception if service account does not have required database permissions.
        /// </summary>
        public Exception CreateDbPermissionsExceptionServiceAccount(string user, Exception innerException = null)
        {
            return new KnowledgeBaseBaseException(DbPermissions, GetMessage("Error_DbPermissions_ServiceAccount", user), innerException);
        }

        /// <summary>
        /// Creates exception if account has bad credintals.
        /// </summary>
        /// <param name="errorMessage">Invalid credintals error message.</param>
        /// <param name="innerException">Inner exception.</param>
        public Exception CreateAccountAuthenticationException(string errorMessage = null, Exception innerException = null)
        {
            // innerException is passed both as a format argument and as the inner exception.
            return
                    !String.IsNullOrEmpty(errorMessage)
                     ? new KnowledgeBaseBaseException(AccountAuthentication, GetMessage("Error_AccountAuthentication_ErrorMessage", errorMessage, innerException), innerException)
                     : new KnowledgeBaseBaseException(AccountAuthentication, GetMessage("Error_AccountAuthentication", innerException), innerException);
        }

        /// <summary>
        /// The message variant depends only on whether account is null or empty. innerException is
        /// attached in both cases, with code "0105".
        /// </summary>
        public Exception CreateAccountPermissionsException(string account = null, Exception innerException = null)
        {
            string errorSting = !String.IsNullOrEmpty(account)
                                    ? GetMessage("Error_AccountPermissions_Account", account)
                                    : GetMessage("Error_AccountPermissions");
            return new KnowledgeBaseBaseException(AccountPermissions, errorSting, innerException);
        }

        public Exception CreateReportingServicesAccessException(Exception innerException = null)
        {
            return new KnowledgeBaseBaseException(ReportingServicesAccess, GetMessage("Error_ReportingServicesAccess"), innerException);
        }

        public Exception CreateSmtpServerAccessException(Exception innerException = null)
        {
            return new KnowledgeBaseBaseException(SmtpServerAccess, GetMessage("Error_SmtpServerAccess"), innerException);
        }

        /// <summary>
        /// Creates exception if higher version already installed.
        /// </summary>
        public Exception CreateHigherVesionInstalledException(Version current, Version target, Exception innerException = null)
        {
            // The versions are formatted into the message exactly as given, for example current
            // 5.2 and target 5.1. No comparison of the two happens here.
            return new KnowledgeBaseBaseException(HigherVesionInstalled,
                                                  GetMessage("Error_HigherVesionInstalled_Current_Target", current, target), innerException);
        }

        /// <summary>
        /// Creates exception if patch for old version installed.
        /// </summary>
        public Exception CreatePatchforOldVersionException(Version current, Version target, Exception innerException = null)
        {
            return new KnowledgeBaseBaseException(PatchforOldVersion,
                                                  GetMessage("Error_PatchforOldVersion_Current_Target", current, target), innerException);
        }

        /// <summary>
        /// Creates exception if apropriate user role not configured on appropriate server.
        /// </summary>
        public Exception CreateAnalysisServicesUserPermissionException(string user, string role, string server, Exception innerException = null)
        {
            return new KnowledgeBaseBaseException(AnalysisServicesUserPermission,
                                                  GetMessage("Error_AnalysisServicesUserPermission_User_Role_Server", user, role, server), innerException);
        }

        /// <summary>
        /// Creates an exception if Analysis Services server has different mode from expected one.
        /// </summary>
        public Exception CreateAnalysisServicesModeException(string serviceMode, string server, Exception innerException = null)
        {
            return new KnowledgeBaseBaseException(AnalysisServicesMode, GetMessage("Error_AnalysisServicesMode_ServerMode_Server", serviceMode, server), innerException);
        }

        /// <summary>
        /// Creates exception if server is not responsive or is not present.
        /// </summary>
        public Exception CreateAnalysisServicesServerConnectionException(string server, Exception innerException = null)
        {
            return new KnowledgeBaseBaseException(AnalysisServerConnection, GetMessage("Error_AnalysisServicesServerConnection", server), innerException);
        }

        /// <summary>
        /// This overload shares code "0121" with the one above. It differs only in the resource key
        /// and in formatting the user before the server.
        /// </summary>
        public Exception CreateAnalysisServicesServerConnectionException(string user, string server, Exception innerException = null)
        {
            return new KnowledgeBaseBaseException(AnalysisServerConnection, GetMessage("Error_AnalysisServicesServerConnectionUnderServiceAccount", user, server), innerException);
        }

        public Exception CreateSqlAgentException(string server, Exception innerException = null)
        {
            return new KnowledgeBaseBaseException(SqlAgent, GetMessage("Error_SqlAgent_Server", server), innerException);
        }

        /// <summary>
        /// Takes no inner exception, so the result has none. The same holds for
        /// CreateUcompletedeSessionException, CreateNotInstalledException and
        /// CreateFullTextSearchNotInstalledException.
        /// </summary>
        public Exception CreateNetVersionIsNotSupportedException()
        {
            return new KnowledgeBaseBaseException(NetVersionIsNotSupported, GetMessage("Error_NetVersionIsNotSupported"));
        }

        public Exception CreateSMORequiredException(Exception innerException = null)
        {
            return new KnowledgeBaseBaseException(SMORequired, GetMessage("Error_SMORequired"), innerException);
        }

        public Exception CreateIncompatibleSessionException(Exception innerException = null)
        {
            return new KnowledgeBaseBaseException(IncompatibleSession, GetMessage("Error_IncompatibleSession"), innerException);
        }

        /// <summary>
        /// The two mode strings are formatted into the message in the order currentMode, then
        /// sessionMode, under code "0114".
        /// </summary>
        public Exception CreateUcompletedeSessionException(string currentMode, string sessionMode)
        {
            return new KnowledgeBaseBaseException(UcompletedeSession, GetMessage("Error_UcompletedeSession_CurrentMode_SessionMode", currentMode, sessionMode));
        }

        public Exception CreateNotInstalledException(string currentMode)
        {
            return new KnowledgeBaseBaseException(NotInstalled, GetMessage("Error_NotInstalled_CurrentMode", currentMode));
        }

        public Exception CreateUnspecifiedException(Exception innerException = null)
        {
            return new KnowledgeBaseBaseException(UnspecifiedError, GetMessage("Error_unspecified"), innerException);
        }

        public Exception CreateFullTextSearchNotInstalledException()
        {
            return new KnowledgeBaseBaseException(FullTextSearchNotInstalled, GetMessage("Error_FullTextSearch"));
        }
        #endregion

        #region Privates
        /// <summary>
        /// CreateKbException is the only reader. Exceptions made by the other methods take their
        /// wrapper from their own field initializer, so replacing this one through the property
        /// does not change their HelpLink.
        /// </summary>
        private IKnowledgeBaseUrlWrapper _knowledgeBaseUrlWrapper = talnerex.SPS.Utility.KnowledgeBase.KnowledgeBaseUrlWrapper.Instance;
        #endregion
    }
}
