namespace BelsaLor.Utils
{
    using BelsaLor.Api.Was.Model;
    using BelsaLor.Enums;

    public static class SearchUtil
    {
        /// <summary>
        /// The agent's name for where a device's data is indexed: "pc" for computers and mobiles,
        /// "pop3" for mail, the service's name for a cloud.
        /// </summary>
        public static string GetSearchTarget(DeviceInfoData device)
        {
            switch (device.DeviceKind)
            {
                case DeviceKind.Imap:
                    return "pop3";
                case DeviceKind.Dropbox:
                    return "dropbox";
                case DeviceKind.GoogleDrive:
                    return "googledrive";
                case DeviceKind.Evernote:
                    return "evernote";
                default:
                    return "pc";
            }
        }

        /// <summary>
        /// A path without its trailing separator, upper-cased, so that two spellings compare equal.
        /// </summary>
        public static string NormalizePath(this string path) => AppFramework.Utils.StringUtil.NormalizePath(path);
    }
}
