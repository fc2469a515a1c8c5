/*
 * Reads configuration once from the MAILOAUTH2_ environment variables, with defaults for the SMTP
 * host, port and login instance, and builds a plain-text message that the configured user sends to
 * themselves.
 */
using System;
using MimeKit;

namespace mailoauth2
{
    static class Global
    {
        public static readonly string TenantId = Environment.GetEnvironmentVariable("MAILOAUTH2_TenantId");
        public static readonly string AppId = Environment.GetEnvironmentVariable("MAILOAUTH2_AppId");
        public static readonly string AppSecret = Environment.GetEnvironmentVariable("MAILOAUTH2_AppSecret");
        public static readonly string Username = Environment.GetEnvironmentVariable("MAILOAUTH2_Username");
        public static readonly string Password = Environment.GetEnvironmentVariable("MAILOAUTH2_Password");
        public static readonly string SmtpHost = Environment.GetEnvironmentVariable("MAILOAUTH2_SmtpHost") ?? "smtp.office365.com";
        /// <summary>
        /// int.Parse runs during type initialization, so a non-numeric MAILOAUTH2_SmtpPort makes
        /// the first use of any Global member fail, not just the port.
        /// </summary>
        public static readonly int SmtpPort = int.Parse(Environment.GetEnvironmentVariable("MAILOAUTH2_SmtpPort") ?? "587");
        public static readonly string Instance = Environment.GetEnvironmentVariable("MAILOAUTH2_Instance") ?? "https://login.microsoftonline.com";
        public static readonly string[] Scopes = { "https://outlook.office365.com/.default" };

        public static MimeMessage CreateSimpleMessage(string subject, string body)
        {
            var message = new MimeMessage();
            // The same address is both sender and recipient, so the message lands in the sending
            // mailbox.
            message.From.Add(MailboxAddress.Parse(Username));
            message.To.Add(MailboxAddress.Parse(Username));
            message.Subject = subject;
            message.Body = new TextPart("plain") { Text = body };
            return message;
        }
    }
}
