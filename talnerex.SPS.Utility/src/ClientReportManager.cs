/*
 * Builds a client report package by driving the injected Builder through a fixed sequence: Init,
 * then configuration, logs, customer and optional attachments, and finally GetPackage. Builder
 * must be set before either Construct is called. The settings overload also assigns configuration
 * and log filters, each just before its matching Add step.
 */
using System.Collections.Generic;
using Valnonex.Contracts.Platform;

namespace talnerex.SPS.Utility
{
    public class ClientReportManager : IClientReportManager
    {
        public ClientReportPackge Construct(IEnumerable<AttachmentInfo> attachments = null)
        {
            Builder.Init();
            Builder.AddConfiguration();
            Builder.AddLogs();
            Builder.SetCustomer();
            // Null attachments are skipped rather than passed to the builder.
            if (attachments != null)
            {
                Builder.AddAttachments(attachments);
            }

            return Builder.GetPackage();
        }

        public IClientReportBuilder Builder { get; set; }

        public ClientReportPackge Construct(ClientReportSettings settings)
        {
            Builder.Init();
            // The lambda captures settings and reads its sub-settings only when the builder
            // invokes it.
            Builder.ConfigurationFilter = cf => cf.GetConfiguration(settings.ConfigurationSettings);
            Builder.AddConfiguration();
            Builder.LogFilter = lf => lf.GetLogs(settings.LogSettings);
            Builder.AddLogs();
            Builder.SetCustomer();
            if (settings.Attachments != null)
            {
                Builder.AddAttachments(settings.Attachments);
            }

            return Builder.GetPackage();
        }
    }
}
