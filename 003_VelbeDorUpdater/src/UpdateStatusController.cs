/*
 * Reports an update's result to a SOAP status service, building the endpoint and binding from
 * settings. RunUpdateController calls Publish after successes and failures. Every error, including
 * a failed connection, is logged and swallowed, so reporting never changes the update's own
 * outcome or exit code.
 */
namespace VelbeDor.Updater
{
    using AppStatus;
    using System;
    using System.ServiceModel;
    using System.Xml;

    internal static class UpdateStatusController
    {
        /// <summary>
        /// Returns at once unless Controller.ReportBack is set. After an error the client is
        /// aborted, not closed, because a faulted WCF channel cannot close cleanly.
        /// </summary>
        internal static void Publish(string appName, Version fromVersion, Version toVersion, bool isService, bool success, string log)
        {
            ApplicationStatusSoapClient client = null;
            try
            {
                if (!Controller.ReportBack)
                {
                    return;
                }
                Controller.AddToLog("Reporting " + (success ? "success" : "failure"));
                EndpointAddress toEndpoint = new EndpointAddress(buildUrl(Properties.Settings.Default.StatusServer, Properties.Settings.Default.StatusSecure));
                client = new ApplicationStatusSoapClient(getBasicHttpBinding(Properties.Settings.Default.StatusSecure), toEndpoint);
                // For example, a service run yields the OS version string followed by
                // "(DOMAIN/user)-Windows Service".
                var osInfo = Environment.OSVersion.ToString() + "(" + Environment.UserDomainName + "/" + Environment.UserName + ")";
                if (isService)
                    osInfo += "-Windows Service";
                client.SendUpdateInformation(appName, Environment.MachineName, fromVersion.ToString(), toVersion.ToString(), success, osInfo, log);
                client.Close();
            }
            catch (Exception ex)
            {
                if (client != null)
                {
                    client.Abort();
                }
                Controller.AddToLog("Unable to report back to VelbeDor about update result " + ex.Message);
            }
        }

        static string buildUrl(string server, bool secure)
        {
            var s = server;
            if (server.Contains(":"))
                s = "[" + server + "]";
            return "http" + (secure ? "s" : "") + "://" + s + "/software/applicationstatus.asmx";
        }
        /// <summary>
        /// Uses transport (HTTPS) security without client credentials when secure, and plain HTTP
        /// otherwise. The message and buffer limits are set to the maximum so large logs fit in one
        /// buffered message.
        /// </summary>
        static BasicHttpBinding getBasicHttpBinding(bool secure)
        {
            BasicHttpBinding result = new BasicHttpBinding
            {
                CloseTimeout = TimeSpan.FromMinutes(3),
                OpenTimeout = TimeSpan.FromMinutes(3),
                ReceiveTimeout = TimeSpan.FromMinutes(10),
                SendTimeout = TimeSpan.FromMinutes(6),
                AllowCookies = false,
                BypassProxyOnLocal = false,
                HostNameComparisonMode = HostNameComparisonMode.StrongWildcard,
                MaxBufferSize = int.MaxValue,
                MaxBufferPoolSize = 512 * 1024,
                MaxReceivedMessageSize = int.MaxValue,
                MessageEncoding = WSMessageEncoding.Text,
                TextEncoding = System.Text.Encoding.UTF8,
                ReaderQuotas = XmlDictionaryReaderQuotas.Max,
                TransferMode = TransferMode.Buffered,
                UseDefaultWebProxy = true,
            };
            if (secure)
            {
                result.Security.Mode = BasicHttpSecurityMode.Transport;
                result.Security.Transport.ClientCredentialType = HttpClientCredentialType.None;

            }
            else
            {
                result.Security.Mode = BasicHttpSecurityMode.None;
            }
            return result;
        }
    }
}
