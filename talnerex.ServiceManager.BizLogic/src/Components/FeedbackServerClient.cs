/*
 * Sends feedback to a remote feedback server through a REST service factory built from the global
 * feedback configuration. Send first registers the feedback, adding the customer name, current
 * user and product version. It then uploads each temp file under the returned feedback id, so
 * registration has to succeed before any file is sent. Connection and credential failures are
 * rethrown as FeedbackServerException with localized messages. The static constructor registers
 * FaultProfile so that those exceptions can be mapped to FaultException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Security;
using AutoMapper;
using Valnonex.Common.DomainModel.Adapter;
using Valnonex.Contracts.ServiceManagement.DataContracts;
using Valnonex.Contracts.ServiceManagement.ServiceContracts;
using Valnonex.Resources;
using Valnonex.Services.Client;
using talnerex.SPS.Licensing;
using talnerex.SPS.Security;
using talnerex.SPS.Utility.GlobalConfiguration;
using System.IO;
using Valnonex.Contracts.Platform.Data;

namespace talnerex.ServiceManager.BizLogic.Components
{
    public class FeedbackServerClient
    {
        static FeedbackServerClient()
        {
            AutomapperTypeAdapterRegistry.RegisterProfile(new FaultProfile());
        }

        private static string GetLocalizedString(string key)
        {
            return GRM.GetString(typeof(FeedbackServerClient), key);
        }

        /// <summary>
        /// With no user name configured the factory connects without credentials, otherwise it uses
        /// the user name and password; HTTPS follows the UseHttps flag.
        /// </summary>
        private RestGenericServiceFactory<IFeedbackServerService> GetServiceFactory()
        {
            var feedbackConfiguration = GlobalConfigurationProvider.Instance.FeedbackConfiguration;
            var emptyCredentials = string.IsNullOrEmpty(feedbackConfiguration.UserName);
            var factory = emptyCredentials ? new RestGenericServiceFactory<IFeedbackServerService>(feedbackConfiguration.Server) : new RestGenericServiceFactory<IFeedbackServerService>(feedbackConfiguration.Server, feedbackConfiguration.UserName, feedbackConfiguration.Password);
            factory.UseHttps = feedbackConfiguration.UseHttps;
            return factory;
        }

        /// <summary>
        /// Prefers the customer name on the core product certificate. If that certificate is
        /// missing or its name is blank, it tries the first certificate's name, then the default
        /// window title, then a fixed placeholder.
        /// </summary>
        private string GetCustomerName()
        {
            var coreCert = Provider.Instance.Cast<Certificate>().FirstOrDefault(c => c.Product == "m42ServiceManagementPlatform");
            var customerName = coreCert != null && !string.IsNullOrWhiteSpace(coreCert.CustomerName)
                ? coreCert.CustomerName
                : Provider.Instance.Cast<Certificate>().FirstOrDefault()?.CustomerName;
            return customerName
                ?? GlobalConfigurationProvider.Instance.GlobalConfiguration.DefaultWindowTitle
                ?? "Customer name N/A";
        }

        public void Send(FeedbackInfo feedbackInfo, Dictionary<string, FileAttachmentInfo> files)
        {
            var info = new FeedbackServerInfo(feedbackInfo)
            {
                Customer = GetCustomerName(),
                UserObjectID = SpsIdentity.Current.UserObjectID,
                Version = talnerex.SPS.Config.Provider.Instance.GetString("talnerex.SPS.Console-productVersion", string.Empty)
            };

            var serviceFactory = GetServiceFactory();

            try
            {
                // The id returned by registration ties each later file upload to this feedback.
                var feedbackId = serviceFactory.Execute(service => service.RegisterFeedback(info));

                foreach (var file in files)
                {
                    // Each temp file is opened read-only and closed once its upload call returns.
                    using (var fileStream = new FileStream(file.Key, FileMode.Open, FileAccess.Read))
                    {
                        serviceFactory.Execute(service => service.AttactFeedbackFile(feedbackId, file.Value.Name, fileStream));
                    }
                }
            }
            catch (System.AggregateException ex)
            {
                // Only the inner exception of the first inner exception is inspected.
                // Endpoint-not-found maps to the connection message and both security exception
                // types map to the credentials message; any other cause is rethrown unchanged.
                if (ex.InnerExceptions != null && ex.InnerExceptions.Count > 0)
                {
                    if (ex.InnerExceptions[0].InnerException is EndpointNotFoundException)
                    {
                        throw new FeedbackServerException(GetLocalizedString("InvalidConnection"), ex);
                    }
                    if (ex.InnerExceptions[0].InnerException is SecurityNegotiationException)
                    {
                        throw new FeedbackServerException(GetLocalizedString("InvalidCredentils"), ex);
                    }
                    if (ex.InnerExceptions[0].InnerException is MessageSecurityException)
                    {
                        throw new FeedbackServerException(GetLocalizedString("InvalidCredentils"), ex);
                    }
                }

                throw;
            }
            catch (MessageSecurityException ex)
            {
                // A MessageSecurityException thrown directly rather than wrapped also maps to the
                // credentials message.
                throw new FeedbackServerException(GetLocalizedString("InvalidCredentils"), ex);
            }
        }
    }
}
