using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using ApplicationControl.Core.CDS;
using Interop.AnyModalCaptureCLR;
using SelsaLia.Core.Profiles;
using Xunit;

namespace SelsaLia.Tests.Cds
{
    public class CdsAccountTests
    {
        const string AccountRoot = "2.16.840.1.113883.3.7";

        /// <summary>The profile server folder with one account in its directory (see stubs/AnyModalCaptureEngine/Cds.cs).</summary>
        static string ServerWithAccount(string loginName, string password, string objectId)
        {
            string folder = Path.Combine(Path.GetTempPath(), "SelsaLiaCds-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "accounts"));
            // Accounts keep lowercase hex SHA-256 of "loginName:password", e.g. of
            // "alice:secret-1", so the file matches what the sign-in compares.
            string hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(loginName + ":" + password))).ToLowerInvariant();
            File.WriteAllText(Path.Combine(folder, "accounts", loginName + ".json"),
                $"{{ \"loginName\": \"{loginName}\", \"objectId\": \"{objectId}\", \"enabled\": true, \"passwords\": [ \"{hash}\" ] }}");
            // The endpoint is the folder's file URI, so no server is needed.
            return new Uri(folder).AbsoluteUri;
        }

        [Fact]
        public void SignedInUsersAccountIsFoundAndOnlyItsBranchesBelongToIt()
        {
            var connection = new ServerConnection(IntPtr.Zero)
            {
                baseEndpoint = ServerWithAccount("alice", "secret-1", AccountRoot + ".42"),
                userName = "alice",
                password = "secret-1",
            };

            IUserAccount account = new CdsUserAccountProvider(new CdsFactory()).GetUserAccountFor(connection, "alice");

            Assert.Equal("alice", account.loginName);
            Assert.Equal(AccountRoot + ".42", account.objectId.ToString());
            // Branches follow whole components: ".42.5" lies under ".42", but ".421" does not,
            // although its text starts with ".42".
            Assert.True(ObjectId.construct(AccountRoot + ".42.5").isBranchOf(account.objectId.root));
            Assert.False(ObjectId.construct(AccountRoot + ".421").isBranchOf(account.objectId.root));
            Assert.False(ObjectId.construct("2.16.840.1.999.1").isBranchOf(account.objectId.root));
        }
    }
}
