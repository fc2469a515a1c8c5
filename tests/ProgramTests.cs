using System;
using System.IO;
using System.Linq;
using System.Reflection;
using MimeKit;
using Xunit;

namespace mailoauth2.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void SendsTheTestMessageFromTheSignedInUser()
        {
            Assembly.Load("mailoauth2").EntryPoint.Invoke(null, new object[] { new string[0] });

            var message = MimeMessage.Load(Directory.GetFiles(Environment.GetEnvironmentVariable("MAILBOX")).Single());
            Assert.Equal("test", message.Subject);
            Assert.Equal("test body", message.TextBody.Trim());
            Assert.Equal(Environment.GetEnvironmentVariable("MAILOAUTH2_Username"), message.From.Mailboxes.Single().Address);
        }
    }
}
