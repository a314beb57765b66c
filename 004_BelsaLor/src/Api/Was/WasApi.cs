/*
 * Wraps the remote service's account, announcement, device, payment and system actions as C#
 * methods. Each method packs its arguments into a dictionary of wire names and hands it to the
 * inherited CallApi, with null when an action takes no arguments. Simple results come back typed
 * through CallApi<T>. List-shaped results come back dynamic, and each element of their list member
 * is turned back into JSON text with ToString and deserialized with Json.NET. One shared instance
 * is reached through the static Instance property, because the constructor is private.
 */
using BelsaLor.Api.Was.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelsaLor.Api.Was
{
    public class WasApi : RestApi
    {
        /// <summary>
        /// These section names are the first argument of every Rest attribute below, so each
        /// method's section is one of these five strings.
        /// </summary>
        private const string SectionAccount = "account";
        private const string SectionAnnounce = "announce";
        private const string SectionDevice = "device";
        private const string SectionPayment = "payment";
        private const string SectionSystem = "system";

        #region Account APIs

        /// <summary>
        /// Rest attributes name the section and action; in this class, the third argument is true
        /// for calls made after sign-in, false for the password reset that a signed-out user asks
        /// for, and omitted for login, register and the system lookups.
        /// </summary>
        [Rest(SectionAccount, "login")]
        public LoginData Login(string email, string password, string deviceKey)
        {
            // The result is deserialized straight into LoginData by the generic CallApi. The
            // device key is sent under the same "device_key" name that the device actions use.
            return CallApi<LoginData>(
                new Dictionary<string, object>
                {
                    {"email", email},
                    {"password", password},
                    {"device_key", deviceKey}
                });
        }

        [Rest(SectionAccount, "logout", true)]
        public void Logout()
        {
            // Parameterless actions in this class pass null rather than an empty dictionary;
            // AccountProfile, DeviceRemoveAll and ExtensionList do the same.
            CallApi(null);
        }

        [Rest(SectionAccount, "register")]
        public void Registration(string email, string password, string country, string lang)
        {
            CallApi(
                new Dictionary<string, object>
                {
                    {"email", email},
                    {"password", password},
                    {"country", country},
                    {"lang", lang}
                });
        }

        [Rest(SectionAccount, "drop", true)]
        public void AccountDrop(string password)
        {
            CallApi(
                new Dictionary<string, object>
                {
                    {"password", password}
                });
        }

        [Rest(SectionAccount, "profile", true)]
        public AccountInfoData AccountProfile()
        {
            return CallApi<AccountInfoData>(null);
        }

        [Rest(SectionAccount, "update_password", true)]
        public void UpdatePassword(string oldPassword, string newPassword)
        {
            // The current password goes under "password", the same key that Login and AccountDrop
            // use, and the replacement goes under "new_password".
            CallApi(
                new Dictionary<string, object>
                {
                    {"password", oldPassword},
                    {"new_password", newPassword},
                });
        }

        [Rest(SectionAccount, "update_sub_email", true)]
        public void UpdateSubEmail(string subEmail)
        {
            CallApi(
                new Dictionary<string, object>
                {
                    {"sub_email", subEmail}
                });
        }

        [Rest(SectionAccount, "update_locale", true)]
        public void UpdateLocale(string lang, string country)
        {
            CallApi(
                new Dictionary<string, object>
                {
                    {"lang", lang},
                    {"country", country}
                });
        }

        [Rest(SectionAccount, "reset_password", false)]
        public void ResetPassword(string email)
        {
            CallApi(
                new Dictionary<string, object>
                {
                    {"email", email}
                });
        }

        #endregion

        #region Announce APIs

        [Rest(SectionAnnounce, "post", true)]
        public void AnnouncePost(string category,
            BelsaLor.Enums.AnnouncePlatform platform, string title,
            string content, string url, string lang)
        {
            // The platform enum is sent as its integer value, not its name; AnnounceModify and
            // GetAnnounceList do the same.
            CallApi(
                new Dictionary<string, object>
                {
                    {"category", category},
                    {"platform", (int)platform},            
                    {"title", title},
                    {"content", content},
                    {"url", url},
                    {"lang", lang}
                });
        }

        [Rest(SectionAnnounce, "modify", true)]
        public void AnnounceModify(int announceIdx, string category,
            BelsaLor.Enums.AnnouncePlatform platform, string title,
            string content, string url, string lang)
        {
            // Modify sends the same fields as post plus the "announce_idx" that picks the
            // announcement to change.
            CallApi(
                new Dictionary<string, object>
                {
                    {"announce_idx", announceIdx},
                    {"category", category},
                    {"platform", (int)platform},            
                    {"lang", lang},
                    {"title", title},
                    {"content", content},
                    {"url", url}
                });
        }

        [Rest(SectionAnnounce, "delete", true)]
        public void AnnounceDelete(int announceIdx)
        {
            CallApi(
                new Dictionary<string, object>
                {
                    {"announce_idx", announceIdx}
                });
        }

        [Rest(SectionAnnounce, "content", true)]
        public BelsaLor.Model.AnnounceData GetAnnounce(int announceIdx)
        {
            return CallApi<BelsaLor.Model.AnnounceData>(
                new Dictionary<string, object>
                {
                    {"announce_idx", announceIdx}
                });
        }

        [Rest(SectionAnnounce, "list", true)]
        public AnnounceListData GetAnnounceList(string category,
            IEnumerable<BelsaLor.Enums.AnnouncePlatform> platforms,
            string lang, int offset, int limit)
        {
            // Category and lang are added only when non-empty, so the server sees no such key at
            // all rather than an empty value. Offset and limit are always sent.
            Dictionary<string, object> parameters = new Dictionary<string,object>();
            if (!string.IsNullOrEmpty(category))
                parameters.Add("category", category);

            // A null platforms argument leaves "platform" out, but an empty sequence sends it with
            // the value 0, because Sum of nothing is 0.
            if(platforms != null)
            {
                // Platforms are combined by adding their integer values. If two platforms had the
                // values 1 and 4, the sent value would be 5. Sum adds every entry, so a platform
                // listed twice is counted twice, and the total matches a bitwise OR only when the
                // listed values are distinct single bits.
                var platformBit = platforms.Sum(platform => (int)platform);
                parameters.Add("platform", platformBit);            
            }

            parameters.Add("offset", offset);
            parameters.Add("limit", limit);

            if (!string.IsNullOrEmpty(lang))
                parameters.Add("lang", lang);

            // The raw response is read dynamically here, because the page list must be
            // deserialized element by element.
            dynamic data = CallApi(parameters);

            AnnounceListData announceListData = new AnnounceListData();
            List<BelsaLor.Model.AnnounceData> announceList = new List<BelsaLor.Model.AnnounceData>();

            // On a null response, the new AnnounceListData is returned before TotalCount or
            // AnnounceList is assigned, so both keep whatever defaults that class gives them.
            if (data == null)
                return announceListData;
            
            // TotalCount is taken from the server's total field, not from the number of elements
            // in this response's list.
            int total = data.total;
            announceListData.TotalCount = total;

            // When total is zero or less, the list member is never read and an empty list is
            // assigned. Otherwise each element is turned back into JSON text and deserialized into
            // AnnounceData.
            if (total > 0)
            {
                for (int index = 0; index < data.list.Count; ++index)
                    announceList.Add(JsonConvert.DeserializeObject<BelsaLor.Model.AnnounceData>(
                        data.list[index].ToString()));
            }

            announceListData.AnnounceList = announceList;
            return announceListData;
        }

        /// <summary>
        /// This overload and the three after it all forward to the full GetAnnounceList, using null
        /// for each filter they leave out. A null filter omits its key from the request.
        /// </summary>
        public AnnounceListData GetAnnounceList(IEnumerable<BelsaLor.Enums.AnnouncePlatform> platforms,
            string lang, int offset, int limit)
        {
            return GetAnnounceList(null, platforms, lang, offset, limit);
        }

        public AnnounceListData GetAnnounceList(BelsaLor.Enums.AnnouncePlatform platform, 
            string lang, int offset, int limit)
        {
            // A single platform is wrapped in a one-element list, so the summed value sent is just
            // that platform's own integer.
            List<BelsaLor.Enums.AnnouncePlatform> platformList = new List<BelsaLor.Enums.AnnouncePlatform>
            {
                platform
            };

            return GetAnnounceList(null, platformList, lang, offset, limit);
        }

        public AnnounceListData GetAnnounceList(string lang, int offset, int limit)
        {
            return GetAnnounceList(null, null, lang, offset, limit);
        }

        public AnnounceListData GetAnnounceList(int offset, int limit)
        {
            return GetAnnounceList(null, null, null, offset, limit);
        }

        #endregion

        #region Device APIs

        /// <summary>
        /// The instance is created lazily on the first read of Instance and reused by every later
        /// read.
        /// </summary>
        static WasApi _wasApi;
        public static WasApi Instance
        {
            get
            {
                if (_wasApi == null)
                    _wasApi = new WasApi();

                return _wasApi;
            }
        }

        /// <summary>
        /// The private constructor makes Instance the only way to obtain a WasApi.
        /// </summary>
        private WasApi()
        {
            
        }

        [Rest(SectionDevice, "profile", true)]
        public DeviceInfoData DeviceProfile(string deviceKey)
        {
            return CallApi<DeviceInfoData>(
                new Dictionary<string, object>
                {
                    {"device_key", deviceKey}
                });
        }

        [Rest(SectionDevice, "list", true)]
        public Dictionary<string, DeviceInfoData> DeviceProfileList()
        {
            Dictionary<string, DeviceInfoData> deviceList = new Dictionary<string,DeviceInfoData>();            

            // Only the first page is requested, with offset 0 and limit 20. No caller argument
            // changes this, so at most the devices in that page are returned.
            dynamic data = CallApi(
                new Dictionary<string, object>
                {
                    {"offset", 0},
                    {"limit", 20}
                });

            // A null response yields an empty dictionary rather than null.
            if (data == null)
                return deviceList;

            int count = data.list.Count;
            for (int i = 0; i < count; ++i )
            {
                DeviceInfoData device = JsonConvert.DeserializeObject<DeviceInfoData>(data.list[i].ToString());
                // Devices are keyed by their own DeviceKey. Dictionary.Add throws
                // ArgumentException if two entries in the response share a key.
                deviceList.Add(device.DeviceKey, device);
            }
            

            return deviceList;
        }

        [Rest(SectionDevice, "register", true)]
        public void DeviceRegist(string deviceKey, string deviceName, BelsaLor.Enums.DeviceKind deviceKind,
            string hostKey, string authKey, string notificationId)
        {
            // The device kind enum is sent as its integer value; the three keys and the
            // notification id are passed through as given.
            CallApi(
                new Dictionary<string, object>
                {
                    {"device_key", deviceKey},
                    {"device_name", deviceName},
                    {"device_kind", (int)deviceKind},
                    {"host_key", hostKey},
                    {"auth_key", authKey},
                    {"notification_id", notificationId}
                });
        }

        [Rest(SectionDevice, "remove", true)]
        public void DeviceRemove(string deviceKey)
        {
            CallApi(
                new Dictionary<string, object>
                {
                    {"device_key", deviceKey}
                });
        }

        [Rest(SectionDevice, "remove_all", true)]
        public void DeviceRemoveAll()
        {
            CallApi(null);
        }

        [Rest(SectionDevice, "status_registered", true)]
        public bool IsRegisteredDevice(string deviceKey)
        {
            dynamic data = CallApi(
                new Dictionary<string, object>
                {
                    {"device_key", deviceKey}
                });

            // The dynamic registered member is converted to bool as the method returns, so the
            // response must carry a value that can bind to bool.
            return data.registered;
        }

        [Rest(SectionDevice, "update_host", true)]
        public void UpdateHost(string deviceKey, string hostKey)
        {
            CallApi(
                new Dictionary<string, object>
                {
                    {"device_key", deviceKey},
                    {"host_key", hostKey}
                });
        }

        [Rest(SectionDevice, "update_auth_key", true)]
        public void UpdateAuthKey(string deviceKey, string authKey)
        {
            CallApi(
                new Dictionary<string, object>
                {
                    {"device_key", deviceKey},
                    {"auth_key", authKey}
                });
        }

        [Rest(SectionDevice, "update_indexing_status", true)]
        public void UpdateIndexingStatus(string deviceKey, BelsaLor.Enums.DeviceIndexingStatus indexingStatus)
        {
            // The indexing status enum is sent as its integer value.
            CallApi(
                new Dictionary<string, object>
                {
                    {"device_key", deviceKey},
                    {"indexing_status", (int)indexingStatus}
                });
        }

        [Rest(SectionDevice, "update_notification_id", true)]
        public void UpdateNotificationId(string deviceKey, string notificationId)
        {
            CallApi(
                new Dictionary<string, object>
                {
                    {"device_key", deviceKey},
                    {"notification_id", notificationId}
                });
        }

        #endregion

        #region Payment APIs

        [Rest(SectionPayment, "register", true)]
        public PaymentData Payment(BelsaLor.Enums.PaymentType paymentType, string paymentKey,
            int term, string description, long? paymentTime = null)
        {
            // Unlike the announcement list, a null paymentTime is not left out. The "payment_time"
            // key is always sent, with a null value when no time is given.
            return CallApi<PaymentData>(
                new Dictionary<string, object>
                {
                    { "payment_type", (int)paymentType },
                    { "payment_key", paymentKey },
                    { "term", term },
                    { "payment_time", paymentTime },    
                    { "description", description }
                });                        
        }

        [Rest(SectionPayment, "list", true)]
        public List<PaymentData> PaymentList(int offset, int limit)
        {
            dynamic data = CallApi(
                new Dictionary<string, object>
                {
                    {"offset", offset},
                    {"limit", limit}
                });

            List<PaymentData> list = new List<PaymentData>();
            // Each element of the response's list is re-serialized and deserialized into
            // PaymentData. The returned list keeps the server's order.
            for (int i = 0; i < data.list.Count; ++i)
                list.Add(JsonConvert.DeserializeObject<PaymentData>(data.list[i].ToString()));

            return list;
        }

        #endregion

        #region System APIs

        [Rest(SectionSystem, "info_type")]
        public SystemInfoData SystemInfo(int majorV, int minorV, int buildV)
        {
            // The system type is fixed to "win", so only that platform's version record is
            // requested.
            var data = CallApi<SystemInfoData>(
                new Dictionary<string, object>
                {
                    {"system_type", "win"}
                });

            var versionTokens = data.Version.Split('.');
            var major = Convert.ToInt32(versionTokens[0]);
            var minor = Convert.ToInt32(versionTokens[1]);
            var build = Convert.ToInt32(versionTokens[2]);

            // A newer major or minor version marks the update Required, while a newer build alone
            // only marks it Needed. With server "2.4.17", a client at 2.3.99 gets Required,
            // 2.4.16 gets Needed, and 2.4.17 or 3.0.0 gets None.
            if(majorV < major)
                data.UpdateStatus = BelsaLor.Enums.UpdateStatus.Required;
            else if(majorV == major)
            {
                if (minorV < minor)
                    data.UpdateStatus = BelsaLor.Enums.UpdateStatus.Required;
                else if (minorV == minor)
                    data.UpdateStatus = (buildV < build) 
                        ? BelsaLor.Enums.UpdateStatus.Needed
                        : BelsaLor.Enums.UpdateStatus.None;
                else
                    data.UpdateStatus = BelsaLor.Enums.UpdateStatus.None;
            }
            else
            {
                data.UpdateStatus = BelsaLor.Enums.UpdateStatus.None;
            }

            return data;
        }

        [Rest(SectionSystem, "extension_list")]
        public Dictionary<string, string> ExtensionList()
        {
            // The response's list is read as an object whose entries each pair a type name with a
            // collection of extensions.
            dynamic data = CallApi(null);

            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            dynamic list = data.list;
            // The mapping is inverted so that each extension points to its type. An entry named
            // "image" holding "jpg" and "png" would add jpg→image and png→image. If one extension
            // appears under two types, Dictionary.Add throws ArgumentException.
            foreach (var item in list)
            {
                var type = item.Name;
                foreach (var extension in item.Value)
                    dictionary.Add(extension.Value, type);
            }

            return dictionary;
        }

        [Rest(SectionSystem, "push_send", true)]
        public void PushSend(string deviceKey, string messageType)
        {
            // The message type is passed through as a raw string, without being converted to an
            // enum.
            CallApi(
                new Dictionary<string, object>
                {
                    { "device_key", deviceKey },
                    { "message_type", messageType }
                });
        }

        [Rest(SectionSystem, "rules_contents", true)]
        public string GetRuleContent(BelsaLor.Enums.RuleType ruleType, string lang)
        {
            // The rule type is sent as its enum member name in lower case, so a member named Terms
            // would be sent as "terms".
            dynamic data = CallApi(
                new Dictionary<string, object>
                {
                    { "rules_type", ruleType.ToString().ToLower() },
                    { "lang", lang }
                });

            // The contents member is converted to string as the method returns.
            return data.contents;
        }

        #endregion
    }
}
