using System;
using System.Threading.Tasks;
using MailKit;
using MailKit.Net.Smtp;
using MailKit.Security;
using Microsoft.Identity.Client;

namespace mailoauth2
{
    class Program
    {

        /// <summary>
        /// This program sends a message authenticating with an OAuth2 access token
        /// 
        /// This program is based in the following Quickstart from microsoft
        /// https://docs.microsoft.com/en-us/azure/active-directory/develop/quickstart-v2-netcore-daemon
        /// </summary> 
        static async Task Main(string[] args)
        {
            var message = Global.CreateSimpleMessage("test", "test body");

            using (var client = new SmtpClient())
            {
                // Port 587 starts in plain text and is upgraded with STARTTLS, so the token is
                // only sent after the channel is encrypted.
                await client.ConnectAsync(Global.SmtpHost, Global.SmtpPort, SecureSocketOptions.StartTls);
                client.AuthenticationMechanisms.Remove("XOAUTH2");
                var sasl = await AzureAuthAsync();
                await client.AuthenticateAsync(sasl);
                await client.SendAsync(message);
                // Passing true sends QUIT before closing so the server ends the session cleanly.
                await client.DisconnectAsync(true);
            }
        }

        /// <summary>
        /// Gets the Access Token for the SMTP Client
        /// </summary>
        /// <returns>Task<SaslMechanismOAuth2 <- sasl mechanism with the access token.</returns>
        static async Task<SaslMechanismOAuth2> AzureAuthAsync()
        {
            // All credentials and scopes come from Global, so this overload takes no arguments.
            return await AzureAuthAsync(Global.TenantId, Global.AppId, Global.AppSecret, Global.Username, Global.Password, Global.Scopes);
        }

        /// <summary>
        /// Gets the Access Token for the SMTP Client
        /// </summary>
        /// <param name="TenantId">The tenant id related to this configuration</param>
        /// <param name="Username">The username used in this principal</param>
        /// <param name="Password">The password used in this principal</param>
        /// <param name="AppId">The Application Id</param>
        /// <param name="AppSecret">The Application client secret</param>
        /// <param name="scopes">The scopes needed for the application in the following format "{resourceid}/{scope}"</param>
        /// <returns>Task<SaslMechanismOAuth2> sasl mechanism with the access token</returns>
        static async Task<SaslMechanismOAuth2> AzureAuthAsync(string TenantId, string AppId, string AppSecret, string Username, string Password, string[] scopes)
        {
            IConfidentialClientApplication confidentialClientApp = ConfidentialClientApplicationBuilder
                .Create(AppId)
                .WithAuthority($"{Global.Instance}/{TenantId}")
                .WithClientSecret(AppSecret)
                .Build();
            AuthenticationResult result = null;
            try
            {
                // Client-credentials flow: the token is issued to the app registration itself, so
                // no user sign-in or consent prompt happens here and the scopes must be
                // application scopes.
                result = await confidentialClientApp.AcquireTokenForClient(scopes).ExecuteAsync();
            }
            catch (MsalServiceException ex)
            {
                // Case when ex.Message contains:
                // AADSTS70011 Invalid scope. The scope has to be of the form "https://resourceUrl/DirectoryAccess.PrimaryDomainManagement"
                // Mitigation: change the scope to be as expected
                System.Console.ReadLine();
                throw;
            }
            // The username only goes into the SASL exchange alongside the token; the server
            // matches it against the mailbox the token is allowed to send as.
            return new SaslMechanismOAuth2(Username, result.AccessToken);
        }
    }
}
