using Valnonex.Common;

namespace talnerex.Portal.BizLayer.Approval
{
    /// <summary>
    /// Writes the entries of the approval processing (creating, closing and removing approval
    /// tasks) to their own "Approval" log.
    /// </summary>
    internal static class ApprovalLogHelper
    {
        private static readonly ILog Log = LogFactory.GetLog("Approval");

        public static void Debug(string message, params object[] args)
        {
            Log.Debug(message, args);
        }

        public static void Info(string message, params object[] args)
        {
            Log.Info(message, args);
        }

        public static void Warn(string message, params object[] args)
        {
            Log.Warning(message, args);
        }
    }
}
