/*
 * Covers start-up and sign-in against the WAS process that BelsaLorHost starts with version 1.2.3,
 * maintenance on and the message "Maintenance_tonight". Each body runs in the client's AppDomain
 * through BelsaLorHost.Run and uses a new random address from NewEmail. Failures are checked by
 * their WasApiException error code.
 */
using System;
using System.IO;
using global::BelsaLor;
using global::BelsaLor.Api.Was;
using global::BelsaLor.Enums;
using global::BelsaLor.Env;
using global::BelsaLor.Exceptions;
using global::BelsaLor.Work;
using Xunit;

namespace Tests.BelsaLor
{
    /// <summary>Start-up and sign-in, against the WAS stand-in.</summary>
    public class SignInTests
    {
        /// <summary>
        /// Ten hex characters from a new GUID, so each call gives an address not yet registered.
        /// </summary>
        private static string NewEmail() => Guid.NewGuid().ToString("N").Substring(0, 10) + "@mail.example.com";

        [Fact]
        public void SystemCheckTellsTheUpdateAndTheMaintenance() => BelsaLorHost.Run(SystemCheck);

        /// <summary>A key of its own each time: under Mono, closing one writable handle of a key ends the others.</summary>
        private static void SetVersion(string version)
        {
            using (var key = SavedRegistry.BelsaLorKey()) key.SetValue("Version", version);
        }

        private static void SystemCheck()
        {
            using (new SavedRegistry())
            {
                // Against server version 1.2.3: 1.2.1 differs only in the last part and gives
                // Needed, 1.1.9 has a lower middle part and gives Required, and 1.2.3 gives None.
                SetVersion("1.2.1");
                var info = CommonWork.GetCheckSystem();
                Assert.Equal(UpdateStatus.Needed, info.UpdateStatus);
                // Maintenance and its message come straight from the server's start-up arguments.
                Assert.True(info.Maintenance);
                Assert.Equal("Maintenance_tonight", info.Message);
                Assert.False(info.ExistDevice);

                SetVersion("1.1.9");
                Assert.Equal(UpdateStatus.Required, CommonWork.GetCheckSystem().UpdateStatus);
                SetVersion("1.2.3");
                Assert.Equal(UpdateStatus.None, CommonWork.GetCheckSystem().UpdateStatus);
            }
        }

        [Fact]
        public void RegistrationMakesAnAccountOnce() => BelsaLorHost.Run(Registration);

        private static void Registration()
        {
            var email = NewEmail();
            WasApi.Instance.Registration(email, "secret1", "KR", "ko");
            var again = Assert.Throws<WasApiException>(() => WasApi.Instance.Registration(email, "secret2", "KR", "ko"));
            // Registering the same address again gives 1002, and the first password still works.
            Assert.Equal(1002, again.ErrorCode);
            Assert.Equal(email, WasApi.Instance.Login(email, "secret1", "dev").Email);
        }

        [Fact]
        public void LoginKeepsAKeyThatAFreshStartReadsBack() => BelsaLorHost.Run(Login);

        private static void Login()
        {
            var email = NewEmail();
            WasApi.Instance.Registration(email, "secret1", "US", "en");
            var refused = Assert.Throws<WasApiException>(() => CommonWork.Login(email, "wrong1"));
            // A wrong password through CommonWork.Login raises the WAS error 1005 unchanged.
            Assert.Equal(1005, refused.ErrorCode);

            CommonWork.Login(email, "secret1");
            string stored;
            // The stored session key is one BinaryWriter string, DES-encrypted through FileUtil;
            // decrypted, it must equal the key in SharedData.
            using (var reader = new BinaryReader(File.OpenRead(Path.Combine(EnvConfigCommon.Instance.CommonEnvFolder, "session.apikey"))))
                stored = FileUtil.DecryptDES(reader.ReadString());
            Assert.Equal(SharedData.Instance.ApiKey, stored);
            Assert.Equal(email, WasApi.Instance.AccountProfile().Email);
        }

        [Fact]
        public void FindPasswordReplacesThePassword() => BelsaLorHost.Run(FindPassword);

        private static void FindPassword()
        {
            var email = NewEmail();
            WasApi.Instance.Registration(email, "secret1", "US", "en");
            WasApi.Instance.ResetPassword(email);
            // ResetPassword replaces the password, so the old one now gives 1005.
            Assert.Equal(1005, Assert.Throws<WasApiException>(() => WasApi.Instance.Login(email, "secret1", "dev")).ErrorCode);
            // Resetting an address never registered gives 1003.
            Assert.Equal(1003, Assert.Throws<WasApiException>(() => WasApi.Instance.ResetPassword(NewEmail())).ErrorCode);
        }

        [Fact]
        public void LogoutEndsTheSession() => BelsaLorHost.Run(Logout);

        private static void Logout()
        {
            BelsaLorHost.SignIn();
            WasApi.Instance.Logout();
            // After Logout the old key is refused with 1202.
            Assert.Equal(1202, Assert.Throws<WasApiException>(() => WasApi.Instance.AccountProfile()).ErrorCode);
        }
    }
}
