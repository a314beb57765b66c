/*
 * Covers the settings window's flows: the device list and its relay, the free-account device
 * limit, cloud devices, premium payments, password change, announcements and account removal.
 * Every body runs in the client's AppDomain through BelsaLorHost.Run and starts by signing in a
 * new account, so the tests share no account state. Calls either go through CommonWork, which
 * fills SharedData, or straight to WasApi. Failures are checked by their WasApiException error
 * code.
 */
using System;
using System.Linq;
using global::BelsaLor.Api.Was;
using global::BelsaLor.Enums;
using global::BelsaLor.Env;
using global::BelsaLor.Exceptions;
using global::BelsaLor.Work;
using Xunit;

namespace Tests.BelsaLor
{
    /// <summary>What the settings window's tabs and dialogs do, against the WAS and KMS stand-ins.</summary>
    public class SettingsTests
    {
        [Fact]
        public void DeviceListComesWithTheRelayFromTheRouter() => BelsaLorHost.Run(DeviceList);

        private static void DeviceList()
        {
            BelsaLorHost.SignIn();
            CommonWork.RefreshAccountInfo();
            // A new account has no device yet, so the start step is Indexing.
            Assert.Equal(CommonWork.StartStep.Indexing, GetStartStepAfterRefresh());
            CommonWork.RegistCurrentDevice();
            // RegistCurrentDevice also fills in the relay address, which must match the router
            // port that BelsaLorHost stored in the domain's data.
            Assert.Equal("127.0.0.1", SharedData.Instance.RelayServerIp);
            Assert.Equal((int)AppDomain.CurrentDomain.GetData("router"), SharedData.Instance.RelayServerPort);
            // The current PC is the only host device on this account.
            Assert.Equal(SharedData.Instance.CurrentDeviceKey, SharedData.Instance.GetHostDeviceInfoDataList().Single().DeviceKey);
            Assert.Equal(CommonWork.StartStep.Main, CommonWork.GetStartStep());
        }

        private static CommonWork.StartStep GetStartStepAfterRefresh()
        {
            // GetStartStep reads from SharedData, so the device list is refreshed first.
            CommonWork.RefreshDeviceInfos();
            return CommonWork.GetStartStep();
        }

        [Fact]
        public void AFreeAccountWithTwoComputersReachesTheLimit() => BelsaLorHost.Run(DeviceLimit);

        private static void DeviceLimit()
        {
            BelsaLorHost.SignIn();
            CommonWork.RefreshAccountInfo();
            WasApi.Instance.DeviceRegist("pc-a", "a", DeviceKind.Windows, "pc-a", "", "");
            WasApi.Instance.DeviceRegist("pc-b", "b", DeviceKind.Windows, "pc-b", "", "");
            // Two other Windows devices put this free account at its limit.
            Assert.Equal(CommonWork.StartStep.LimitDevice, GetStartStepAfterRefresh());

            // the ghost devices: the other computers, none of them answering
            foreach (var ghost in SharedData.Instance.GetGhostDeviceInfoDataList())
                WasApi.Instance.DeviceRemove(ghost.DeviceKey);
            // With the other computers removed, only this PC is left and the step goes back to
            // Indexing.
            Assert.Equal(CommonWork.StartStep.Indexing, GetStartStepAfterRefresh());
        }

        [Fact]
        public void ACloudDeviceIsAddedAndRemoved() => BelsaLorHost.Run(CloudDevice);

        private static void CloudDevice()
        {
            BelsaLorHost.SignIn();
            // Registers a Dropbox device under the current PC's key, with "token-1" stored as its
            // AuthKey.
            WasApi.Instance.DeviceRegist("drop-1", "Dropbox", DeviceKind.Dropbox, SharedData.Instance.CurrentDeviceKey, "token-1", "drop-1");
            var device = WasApi.Instance.DeviceProfile("drop-1");
            Assert.Equal(DeviceKind.Dropbox, device.DeviceKind);
            Assert.Equal("token-1", device.AuthKey);
            WasApi.Instance.DeviceRemove("drop-1");
            Assert.False(WasApi.Instance.DeviceProfileList().ContainsKey("drop-1"));
            // A second removal of the same device fails with 2001.
            Assert.Equal(2001, Assert.Throws<WasApiException>(() => WasApi.Instance.DeviceRemove("drop-1")).ErrorCode);
        }

        [Fact]
        public void ACouponIsRefusedAndAPaidYearLoads() => BelsaLorHost.Run(Premium);

        private static void Premium()
        {
            BelsaLorHost.SignIn();
            // A new account starts out expired.
            Assert.True(WasApi.Instance.AccountProfile().IsExpired);
            // The coupon is refused with 3001 and leaves the account expired with no payments.
            Assert.Equal(3001, Assert.Throws<WasApiException>(() => WasApi.Instance.Payment(PaymentType.Coupon, "coupon-1", 0, "coupon")).ErrorCode);
            Assert.True(WasApi.Instance.AccountProfile().IsExpired);
            Assert.Empty(WasApi.Instance.PaymentList(0, 20));

            // the payment side: PayPal's notice registers a year (12 months)
            WasStandInProcess.PostTo((string)AppDomain.CurrentDomain.GetData("was"), "payment/register", SharedData.Instance.ApiKey,
                "payment_type", ((int)PaymentType.PayPal).ToString(), "payment_key", "paypal-1", "term", "12");
            var profile = WasApi.Instance.AccountProfile();
            Assert.False(profile.IsExpired);
            // Allows one day either way around one year from now.
            Assert.InRange((profile.ExpireDate - DateTime.Now.AddYears(1)).TotalDays, -1, 1);
            Assert.Equal(PaymentType.PayPal, WasApi.Instance.PaymentList(0, 20).Single().PaymentType);
        }

        [Fact]
        public void PasswordChangeRefusesAWrongOldPassword() => BelsaLorHost.Run(PasswordChange);

        private static void PasswordChange()
        {
            var email = BelsaLorHost.SignIn();
            // A wrong old password gives 1005, the same code as a wrong password at login.
            Assert.Equal(1005, Assert.Throws<WasApiException>(() => WasApi.Instance.UpdatePassword("wrong1", "secret2")).ErrorCode);
            WasApi.Instance.UpdatePassword("secret1", "secret2");
            // Only the new password signs in afterwards.
            Assert.Equal(email, WasApi.Instance.Login(email, "secret2", "dev").Email);
        }

        [Fact]
        public void AnnouncementsAreListedForThePlatform() => BelsaLorHost.Run(Announcements);

        private static void Announcements()
        {
            BelsaLorHost.SignIn();
            WasApi.Instance.AnnouncePost("notice", AnnouncePlatform.WinX86, "Windows notice", "body", "", "en");
            WasApi.Instance.AnnouncePost("notice", AnnouncePlatform.Android, "Android notice", "body", "", "en");
            var list = WasApi.Instance.GetAnnounceList(AnnouncePlatform.WinX86, "en", 0, 20);
            Assert.Contains(list.AnnounceList, a => a.Title == "Windows notice");
            // Only announcements for the requested platform are listed.
            Assert.DoesNotContain(list.AnnounceList, a => a.Title == "Android notice");
        }

        [Fact]
        public void AccountDropNeedsThePassword() => BelsaLorHost.Run(AccountDrop);

        private static void AccountDrop()
        {
            var email = BelsaLorHost.SignIn();
            Assert.Equal(1005, Assert.Throws<WasApiException>(() => WasApi.Instance.AccountDrop("wrong1")).ErrorCode);
            WasApi.Instance.AccountDrop("secret1");
            // After the drop, logging in gives 1003, the code ResetPassword also gives for an
            // address never registered.
            Assert.Equal(1003, Assert.Throws<WasApiException>(() => WasApi.Instance.Login(email, "secret1", "dev")).ErrorCode);
        }
    }
}
