/*
 * Wraps a remote service reached through the RestApi base class's CallApi, which takes a group
 * name, an action name and a parameter dictionary. It offers three calls: sending a push message,
 * listing device profiles and checking whether a device is registered. The API key is read once
 * from a per-user file, DES-decoded and cached until InvalidApiKey clears it, so the next
 * GetApiKey reads the file again. A single lazily created instance is shared through Instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using BelsaLor.Api.Was.Model;
using fenlania.Was.Exceptions;
using RestSharp;

namespace fenlania.Was
{
    public class WasApi : RestApi
    {
        /// <summary>
        /// Stays null until Instance is first read; the private constructor leaves Instance as the
        /// only way to get an object.
        /// </summary>
        private static WasApi _wasApi;

        public static WasApi Instance
        {
            get { return _wasApi ?? (_wasApi = new WasApi()); }
        }

        private WasApi()
        {
        }

        /// <summary>
        /// Caches the decoded key; null or empty means the key file must be read again.
        /// </summary>
        private String ApiKey { get; set; }

        public void PushSend(String deviceKey, String messageType, String message)
        {
            // Passes include_child_device as false, so the request names only the given device
            // key.
            var parameters = new Dictionary<String, Object>
            {
                {"device_key", deviceKey},
                {"include_child_device", false},
                {"message_type", messageType},
                {"message", message}
            };

            CallApi("system", "push_send", parameters);
        }

        public Dictionary<String, DeviceInfoData> DeviceProfileList()
        {
            // Asks for offset 0 and limit 20 in one call; no further pages are requested.
            var parameters = new Dictionary<String, Object>
            {
                {"offset", 0},
                {"limit", 20}
            };
            var resultList = new Dictionary<String, DeviceInfoData>();
            dynamic result = CallApi("device", "list", parameters);

            if (result == null)
                return resultList;

            // Copies each dynamic list entry field by field; a missing member or an incompatible
            // type fails at run time, not at compile time.
            for (var idx = 0; idx < result.list.Count; ++idx)
            {
                var data = new DeviceInfoData()
                {
                    HostKey = result.list[idx].host_key,
                    DeviceKey = result.list[idx].device_key,
                    DeviceName = result.list[idx].device_name,
                    DeviceKind = result.list[idx].device_kind,
                    AuthKey = result.list[idx].auth_key,
                    NotificationId = result.list[idx].notification_id,
                    UsersIdx = result.list[idx].users_idx,
                    HostNatIp = result.list[idx].host_nat_ip,
                    HostNatPort = result.list[idx].host_nat_port,
                    HostLocalIp = result.list[idx].host_local_ip,
                    HostLocalPort = result.list[idx].host_local_port,
                    DeviceNatIp = result.list[idx].device_nat_ip,
                    DeviceNatPort = result.list[idx].device_nat_port,
                    DeviceLocalIp = result.list[idx].device_local_ip,
                    DeviceLocalPort = result.list[idx].device_local_port,
                    IndexingStatus = result.list[idx].indexing_status
                };

                // Keys the result by device key, and Dictionary.Add throws ArgumentException if
                // two entries share one.
                resultList.Add(data.DeviceKey, data);
            }

            return resultList;
        }

        public Boolean IsRegisteredDevice(String deviceKey)
        {
            var parameters = new Dictionary<String, Object>()
            {
                {"device_key", deviceKey}
            };

            dynamic result = CallApi("device", "status_registered", parameters);

            // The dynamic registered member is converted to Boolean on return.
            return result.registered;
        }

        protected override String GetApiKey()
        {
            if (!String.IsNullOrEmpty(ApiKey))
                return ApiKey;

            try
            {
                // Builds the path under the user's roaming application data folder, ending in
                // BelsaLor\Common\session.apikey.
                var apiKeyFile = String.Format("{0}\\{1}\\Common\\{2}",
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "BelsaLor",
                    "session.apikey");

                if (!File.Exists(apiKeyFile))
                    throw new NotFoundApiKeyException();

                // Opening with FileShare.ReadWrite lets the read succeed while another process has
                // the file open for writing.
                using (var br = new BinaryReader(File.Open(apiKeyFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    // BinaryReader.ReadString expects a length-prefixed string, which holds the
                    // Base64 ciphertext.
                    var enApikey = br.ReadString();
                    var deApikey = DecodeDes(enApikey, "CHANGEME");

                    ApiKey = deApikey;
                    return deApikey;
                }
            }
            catch
            {
                throw new NotFoundApiKeyException();
            }
        }

        protected override void InvalidApiKey()
        {
            ApiKey = null;
        }

        private String DecodeDes(String input, String key)
        {
            var keyBytes = System.Text.Encoding.ASCII.GetBytes(key);
            // The same bytes serve as both key and IV, and DES needs exactly 8 of them.
            var desCrypto = new DESCryptoServiceProvider
            {
                Key = keyBytes,
                IV = keyBytes
            };

            var outStream = new MemoryStream();
            var desDecrypt = new CryptoStream(outStream, desCrypto.CreateDecryptor(), CryptoStreamMode.Write);

            var cipherBytes = Convert.FromBase64String(input);
            desDecrypt.Write(cipherBytes, 0, cipherBytes.Length);

            desDecrypt.FlushFinalBlock();

            // GetBuffer returns the whole backing array, which can be longer than the written
            // data; its unused tail is zero bytes.
            var result = System.Text.Encoding.UTF8.GetString(outStream.GetBuffer());
            // Splitting at the first NUL drops that zero-filled tail, leaving only the decrypted
            // text.
            return result.Split('\0')[0];
        }
    }
}
