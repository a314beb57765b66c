/*
 * Holds process-wide settings in two singletons. EnvServer reads server addresses and third-party
 * API keys once, from ServerInfo.xml in the application base directory, on first access. Each of
 * its getters falls back to a built-in default when the file value is empty, zero or null.
 * SharedData keeps shared state such as the account, relay server and device maps, which other
 * code assigns. It derives the host, current and disconnected device lists from those maps, which
 * start null, so the device lookups work only after both maps are assigned.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AppFramework.Utils;
using KMSCC;
using BelsaLor.Api.Was.Model;
using BelsaLor.Model;
using BelsaLor.Utils;

#endregion

namespace BelsaLor.Env
{
    public class EnvServer
    {
        /// <summary>
        /// Values read from the file. This is an empty ServerInfoData when the file is missing or
        /// cannot be parsed, so every getter then returns its default.
        /// </summary>
        private readonly ServerInfoData _serverInfo;
        private static EnvServer _instance;
        /// <summary>
        /// Fallbacks keyed by property name. The getters read them only when the matching file
        /// value is empty, zero or null.
        /// </summary>
        private readonly Dictionary<string, object> _defaultSettings;

        /// <summary>
        /// Server 환경 값을 초기화 한다.
        /// </summary>
        public static EnvServer Instance => _instance ?? (_instance = new EnvServer());

        /// <summary>
        /// True only when ServerInfo.xml was found and every read in the constructor finished
        /// without an exception.
        /// </summary>
        public bool IsTest { get; private set; }
        /// <summary>
        /// Read from the optional IsOnlyRelay node. It is false when the file is missing or
        /// unreadable, or when the node is absent.
        /// </summary>
        public bool IsOnlyRelay { get; private set; }

        /// <summary>
        /// 기본 값 Server Info 파일 값 이상한 경우 하드코딩된 기본값 사용
        /// </summary>
        private EnvServer()
        {
            _defaultSettings = new Dictionary<string, object>
            {
                {"ApiDomain", "https://www.service.example"},
                {"RouterServerIp", "router.service.example"},
                {"RouterServerPort", 50007},
                {"WebDomain", "https://www.service.example"},
                {"DropboxKey", "YOUR_DROPBOX_KEY"},
                {"DropboxSecret", "YOUR_DROPBOX_SECRET"},
                {"EvernoteKey", "YOUR_EVERNOTE_KEY"},
                {"EvernoteSecret", "YOUR_EVERNOTE_SECRET"},
                {"EvernoteSandbox", false},
                {"GoogleKey", "YOUR_GOOGLE_CLIENT_ID"},
                {"GoogleSecret", "YOUR_GOOGLE_CLIENT_SECRET"},
                {"TwitterKey", "YOUR_TWITTER_KEY"},
                {"TwitterSecret", "YOUR_TWITTER_SECRET"}
            };


            // The path is the application base directory joined to the file name with a backslash.
            var fullPath = string.Format("{0}\\{1}",
                AppDomain.CurrentDomain.BaseDirectory, "ServerInfo.xml");

            // A missing file leaves IsTest and IsOnlyRelay false and makes every getter use its
            // default.
            if (!File.Exists(fullPath))
            {
                _serverInfo = new ServerInfoData();
                return;
            }


            // Any failure while loading or reading the XML goes to the catch. Values read so far
            // were only locals, so they are dropped and _serverInfo is always assigned.
            try
            {
                var xmlDoc = new System.Xml.XmlDocument();
                xmlDoc.Load(fullPath);

                var routerServerIp = XmlUtil.GetSingleNodeStringData(xmlDoc, "/ServerInfo/RouterServerIp");
                var routerServerPort = Convert.ToInt32(XmlUtil.GetSingleNodeIntData(xmlDoc, "/ServerInfo/RouterServerPort"));
                var apiDomain = XmlUtil.GetSingleNodeStringData(xmlDoc, "/ServerInfo/ApiDomain");
                var apiVersion = XmlUtil.GetSingleNodeStringData(xmlDoc, "/ServerInfo/ApiVersion");
                var webDomain = XmlUtil.GetSingleNodeStringData(xmlDoc, "/ServerInfo/WebDomain");
                var dropboxKey = XmlUtil.GetSingleNodeStringData(xmlDoc, "/ServerInfo/DropboxKey");
                var dropboxSecret = XmlUtil.GetSingleNodeStringData(xmlDoc, "/ServerInfo/DropboxSecret");
                var googleKey = XmlUtil.GetSingleNodeStringData(xmlDoc, "/ServerInfo/GoogleKey");
                var googleSecret = XmlUtil.GetSingleNodeStringData(xmlDoc, "/ServerInfo/GoogleSecret");
                var evernoteKey = XmlUtil.GetSingleNodeStringData(xmlDoc, "/ServerInfo/EvernoteKey");
                var evernoteSecret = XmlUtil.GetSingleNodeStringData(xmlDoc, "/ServerInfo/EvernoteSecret");
                var evernoteSandbox = XmlUtil.GetSingleNodeBoolData(xmlDoc, "/ServerInfo/EvernoteSandbox");
                var twitterKey = XmlUtil.GetSingleNodeStringData(xmlDoc, "/ServerInfo/TwitterKey");
                var twitterSecret = XmlUtil.GetSingleNodeStringData(xmlDoc, "/ServerInfo/TwitterSecret");

                // Values are stored exactly as read. Empty ones are not replaced here but in each
                // getter, so the default is applied on every read.
                _serverInfo = new ServerInfoData
                {
                    RouterServerIp = routerServerIp,
                    RouterServerPort = routerServerPort,
                    ApiDomain = apiDomain,
                    ApiVersion = apiVersion,
                    WebDomain = webDomain,
                    DropboxKey = dropboxKey,
                    DropboxSecret = dropboxSecret,
                    GoogleKey = googleKey,
                    GoogleSecret = googleSecret,
                    EvernoteKey = evernoteKey,
                    EvernoteSecret = evernoteSecret,
                    EvernoteSandbox = evernoteSandbox,
                    TwitterKey = twitterKey,
                    TwitterSecret = twitterSecret
                };

                // This read comes after _serverInfo is built, so a failure here still resets
                // _serverInfo to empty in the catch and leaves IsTest false.
                IsOnlyRelay = XmlUtil.GetSingleNodeBoolData(xmlDoc, "/ServerInfo/IsOnlyRelay", false) ?? false;
                IsTest = true;
            }
            catch (Exception)
            {
                _serverInfo = new ServerInfoData();
            }
        }

        public string RouterServerIp
        {
            get
            {
                // An empty or missing string falls back to the default. All the string getters
                // below follow the same rule.
                if (string.IsNullOrEmpty(_serverInfo.RouterServerIp))
                    return _defaultSettings["RouterServerIp"].ToString();
                return _serverInfo.RouterServerIp;
            }
        }

        public int RouterServerPort
        {
            get
            {
                // Zero means unset, so a port read as 0 yields the default of 50007.
                if (_serverInfo.RouterServerPort == 0)
                    return Convert.ToInt32(_defaultSettings["RouterServerPort"].ToString());
                return _serverInfo.RouterServerPort;
            }
        }

        public string ApiDomain
        {
            get
            {
                if (string.IsNullOrEmpty(_serverInfo.ApiDomain))
                    return _defaultSettings["ApiDomain"].ToString();
                return _serverInfo.ApiDomain;
            }
        }

        public string WebDomain
        {
            get
            {
                if (string.IsNullOrEmpty(_serverInfo.WebDomain))
                    return _defaultSettings["WebDomain"].ToString();
                return _serverInfo.WebDomain;
            }
        }

        public string DropboxKey
        {
            get
            {
                if (string.IsNullOrEmpty(_serverInfo.DropboxKey))
                    return _defaultSettings["DropboxKey"].ToString();
                return _serverInfo.DropboxKey;
            }
        }

        public string DropboxSecret
        {
            get
            {
                if (string.IsNullOrEmpty(_serverInfo.DropboxSecret))
                    return _defaultSettings["DropboxSecret"].ToString();
                return _serverInfo.DropboxSecret;
            }
        }

        public string GoogleKey
        {
            get
            {
                if (string.IsNullOrEmpty(_serverInfo.GoogleKey))
                    return _defaultSettings["GoogleKey"].ToString();
                return _serverInfo.GoogleKey;
            }
        }

        public string GoogleSecret
        {
            get
            {
                if (string.IsNullOrEmpty(_serverInfo.GoogleSecret))
                    return _defaultSettings["GoogleSecret"].ToString();
                return _serverInfo.GoogleSecret;
            }
        }

        public string EvernoteKey
        {
            get
            {
                if (string.IsNullOrEmpty(_serverInfo.EvernoteKey))
                    return _defaultSettings["EvernoteKey"].ToString();
                return _serverInfo.EvernoteKey;
            }
        }

        public string EvernoteSecret
        {
            get
            {
                if (string.IsNullOrEmpty(_serverInfo.EvernoteSecret))
                    return _defaultSettings["EvernoteSecret"].ToString();
                return _serverInfo.EvernoteSecret;
            }
        }

        public bool EvernoteSandbox
        {
            get
            {
                // Unlike the string values, a file value of false is kept. Only null falls back to
                // the default, which is false.
                if (_serverInfo.EvernoteSandbox != null) return Convert.ToBoolean(_serverInfo.EvernoteSandbox);
                return Convert.ToBoolean(_defaultSettings["EvernoteSandbox"]);
            }
        }

        public string TwitterKey
        {
            get
            {
                if (string.IsNullOrEmpty(_serverInfo.TwitterKey))
                    return _defaultSettings["TwitterKey"].ToString();
                return _serverInfo.TwitterKey;
            }
        }

        public string TwitterSecret
        {
            get
            {
                if (string.IsNullOrEmpty(_serverInfo.TwitterSecret))
                    return _defaultSettings["TwitterSecret"].ToString();
                return _serverInfo.TwitterSecret;
            }
        }
    }

    public class SharedData
    {
        #region Singleton

        private static readonly object LockObject = new object();
        private static volatile SharedData _sharedData;

        public static SharedData Instance
        {
            get
            {
                // Double-checked locking. The volatile field lets this unlocked read skip the lock
                // once the instance exists. The second check inside the lock stops two threads
                // that both saw null from each creating an instance.
                if (_sharedData != null) return _sharedData;
                lock (LockObject)
                {
                    if (_sharedData == null)
                    {
                        _sharedData = new SharedData();
                    }
                }

                return _sharedData;
            }
        }

        /// <summary>
        /// Only AppSetting and CurrentDeviceKey get real values here. The other members stay null
        /// or 0 until other code assigns them.
        /// </summary>
        private SharedData()
        {
            DeviceInfoDataMap = null;
            AccountInfoData = null;
            RelayServerPort = 0;
            RelayServerIp = null;
            CurrentDeviceKey = KMSClient.GetDeviceKey();
            SystemInfo = null;
            AppSetting = new Setting();
            HostInfoDataMap = null;
            ApiKey = null;
        }

        public string ApiKey { get; set; }
        public AccountInfoData AccountInfoData { get; set; }

        /// <summary>
        /// 서버에서 조회한 VFS정보에 본인 디바이스나 다운로드 링크 정보가 포함된 디바이스 목록
        /// </summary>
        public Dictionary<string, HostInfoData> HostInfoDataMap { get; set; }


        /// <summary>
        /// 서버에서 조회한 VFS정보에 상대 디바이스 정보까지 자동으로 매핑된 디바이스 목록
        /// </summary>
        public Dictionary<string, DeviceInfoData> DeviceInfoDataMap { get; set; }
        public Setting AppSetting { get; set; }
        public SystemInfoData SystemInfo { get; set; }
        public string CurrentDeviceKey { get; set; }
        public string RelayServerIp { get; set; }
        public int RelayServerPort { get; set; }
        /// <summary>
        /// Not set in the constructor, so it stays null until assigned.
        /// </summary>
        public Dictionary<string, string> FileTypeMap { get; set; }

        #endregion

        /// <summary>
        /// Uses the application's current UI culture when one is set (Korean gives "ko", for
        /// example). Otherwise it falls back to LocaleUtil.
        /// </summary>
        public string Lang
        {
            get
            {
                if (BelsaLorApplication.CurrentUiCulture != null)
                    return BelsaLorApplication.CurrentUiCulture.TwoLetterISOLanguageName;

                return LocaleUtil.GetIsoTwoLetterLanguageName();
            }
        }

        #region .. 노드 디바이스 조회 ..

        /// <summary>
        /// Every key in HostInfoDataMap must also be in DeviceInfoDataMap, or the indexer throws
        /// KeyNotFoundException. The result is sorted by DeviceInfoData's own default comparison.
        /// </summary>
        public List<DeviceInfoData> GetHostDeviceInfoDataList()
        {
            var hostDevices = HostInfoDataMap.Keys.Select(key => DeviceInfoDataMap[key])
                .ToList();
            hostDevices.Sort();
            return hostDevices;
        }

        public DeviceInfoData GetCurrentDeviceInfoData()
        {
            // Returns null when the current device is not in the map. A null CurrentDeviceKey
            // would make ContainsKey throw.
            if (!DeviceInfoDataMap.ContainsKey(CurrentDeviceKey))
                return null;

            return DeviceInfoDataMap[CurrentDeviceKey];
        }

        public List<DeviceInfoData> GetAllDeviceInfoDataList()
        {
            // The order follows the dictionary's enumeration, not the sorted order used for host
            // devices.
            return DeviceInfoDataMap.Select(deviceInfoData => deviceInfoData.Value).ToList();
        }


        public List<DeviceInfoData> GetGhostDeviceInfoDataList()
        {
            // Returns the host devices, other than the current one, whose Connect is false. For
            // example, hosts A (current), B (connected) and C (disconnected) give [C]. The current
            // device is looked up again for each element.
            return GetHostDeviceInfoDataList().Where(device => device != GetCurrentDeviceInfoData()).Where(device => !device.Connect).ToList();
        }

        #endregion
    }
}
