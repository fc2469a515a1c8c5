/*
 * Runs the program end to end: it calls a six-parameter non-public static method with bad
 * credentials and expects an identity-service error, then runs the entry point and checks the
 * single file in the MAILBOX directory.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Identity.Client;
using MimeKit;
using Xunit;

namespace mailoauth2.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void SendsTheTestMessageFromTheSignedInUser()
        {
            var main = Assembly.Load("mailoauth2").EntryPoint;
            // Single throws unless exactly one non-public static method on the entry type takes
            // six parameters, so adding another such method breaks this lookup.
            var auth = main.DeclaringType.GetMethods(BindingFlags.NonPublic | BindingFlags.Static).Single(m => m.GetParameters().Length == 6);
            // With empty standard input, any console read sees end of input instead of waiting.
            Console.SetIn(new StringReader(""));
            Assert.ThrowsAsync<MsalServiceException>(() => (Task)auth.Invoke(null, new object[] { "wrong", "wrong", "wrong", null, null, new[] { "s" } })).Wait();
            main.Invoke(null, new object[] { new string[0] });

            var message = MimeMessage.Load(Directory.GetFiles(Environment.GetEnvironmentVariable("MAILBOX")).Single());
            Assert.Equal("test", message.Subject);
            Assert.Equal("test body", message.TextBody.Trim());
            Assert.Equal(Environment.GetEnvironmentVariable("MAILOAUTH2_Username"), message.From.Mailboxes.Single().Address);
        }
    }
}
