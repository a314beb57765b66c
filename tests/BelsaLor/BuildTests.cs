/*
 * Covers client pieces that need no running agent. The tests check that WAS JSON fields are read
 * into the enums and dates, that Setting saves and loads, and that SearchUtil maps a device kind
 * to a search target. Only FileTypeInDomain runs through BelsaLorHost.Run inside the client's
 * AppDomain, where FileUtil can look up extensions.
 */
using System;
using System.IO;
using global::BelsaLor;
using global::BelsaLor.Api.Was;
using global::BelsaLor.Api.Was.Model;
using global::BelsaLor.Enums;
using global::BelsaLor.Env;
using global::BelsaLor.Model;
using global::BelsaLor.Utils;
using Newtonsoft.Json;
using Xunit;

namespace Tests.BelsaLor
{
    public class BuildTests
    {
        [Fact]
        public void ConvertersReadWasJson()
        {
            var device = JsonConvert.DeserializeObject<DeviceInfoData>(
                "{\"device_key\":\"d1\",\"device_kind\":22,\"indexing_status\":\"2\",\"created_time\":1577836800}");
            Assert.Equal(DeviceKind.GoogleDrive, device.DeviceKind);
            Assert.Equal(DeviceIndexingStatus.OAuthExpire, device.IndexingStatus);
            // created_time is in Unix seconds: 1577836800 is 2020-01-01 00:00 UTC, compared after
            // conversion back to UTC.
            Assert.Equal(new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc), device.CreateTime.ToUniversalTime());

            // Here payment_type is the enum's name and created_time a "yyyy-MM-dd HH:mm:ss"
            // string, read without a time zone.
            var payment = JsonConvert.DeserializeObject<PaymentData>("{\"payment_type\":\"Coupon\",\"created_time\":\"2020-01-02 03:04:05\"}");
            Assert.Equal(PaymentType.Coupon, payment.PaymentType);
            Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5), payment.CreatedTime);

            // A null created_time must deserialize without throwing.
            var notice = JsonConvert.DeserializeObject<AnnounceData>("{\"platform\":4,\"created_time\":null}");
            Assert.Equal(AnnouncePlatform.WinX86, notice.Platform);
        }

        [Fact]
        public void SettingIsSavedAndReadBack()
        {
            var setting = new Setting { IsFirst = false, IsShowSearchBoxTutorial = false, LastAnnounceTime = new DateTime(2024, 5, 6) };
            setting.Save();
            // A new Setting reads back what Save wrote; IsShowEnvironmentTutorial was never set,
            // so it keeps its default of true.
            var again = new Setting();
            Assert.False(again.IsFirst);
            Assert.False(again.IsShowSearchBoxTutorial);
            Assert.True(again.IsShowEnvironmentTutorial);
            Assert.Equal(new DateTime(2024, 5, 6), again.LastAnnounceTime);
            Assert.True(File.Exists(Path.Combine(EnvConfigCommon.Instance.CommonEnvFolder, "setting.xml")));
        }

        [Fact]
        public void SearchTargetFollowsTheDeviceKind()
        {
            // Android still searches as "pc", and an Imap device as "pop3".
            Assert.Equal("pc", SearchUtil.GetSearchTarget(new DeviceInfoData { DeviceKind = DeviceKind.Android }));
            Assert.Equal("pop3", SearchUtil.GetSearchTarget(new DeviceInfoData { DeviceKind = DeviceKind.Imap }));
            Assert.Equal("dropbox", SearchUtil.GetSearchTarget(new DeviceInfoData { DeviceKind = DeviceKind.Dropbox }));
        }

        [Fact]
        public void FileTypeComesFromTheWasExtensionList() => BelsaLorHost.Run(FileTypeInDomain);

        private static void FileTypeInDomain()
        {
            // The extension lookup ignores case ("PDF"), and an unknown extension falls back to
            // "etc".
            Assert.Equal("document", FileUtil.GetFileType("PDF"));
            Assert.Equal("image", FileUtil.GetFileType("png"));
            Assert.Equal("etc", FileUtil.GetFileType("xyz"));
        }
    }
}
