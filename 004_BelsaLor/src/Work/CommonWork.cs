/*
 * Startup and session steps shared by the app's windows, built on the SharedData singleton and the
 * WasApi instance. Login stores the API key, RefreshAccountInfo and RefreshDeviceInfos load the
 * account and the device maps, and GetStartStep then chooses the first screen from them.
 * GetCheckSystem pairs the version stored in the registry with the server's system info.
 */
using BelsaLor.Api.Was;
using BelsaLor.Api.Was.Model;
using BelsaLor.Enums;
using BelsaLor.Env;
using BelsaLor.Localization;
using BelsaLor.Model;
using BelsaLor.Utils;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Windows;

namespace BelsaLor.Work
{
    /// <summary>
    /// 공통 업무
    /// </summary>
    public static class CommonWork
    {
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// 시스템 체크
        /// </summary>
        /// <returns></returns>
        public static SystemInfoData GetCheckSystem()
        {
            string appVersion = GetInstalledAppVersion();
            if (string.IsNullOrEmpty(appVersion))
                throw new Exception(Localize.s99_err_invalid_versioninfo);

            // A version such as 1.4.12 yields 1, 4 and 12. Fewer than three parts, or a part that
            // is not a number, throws here and the exception reaches the caller.
            string[] appVersionSplit = appVersion.Split('.');

            int majorVersion = Convert.ToInt32(appVersionSplit[0]);
            int minorVersion = Convert.ToInt32(appVersionSplit[1]);
            int buildVersion = Convert.ToInt32(appVersionSplit[2]);

            SystemInfoData systemInfo = WasApi.Instance.SystemInfo(majorVersion, minorVersion, buildVersion);
            // ExistDevice is filled by a separate call that checks this PC's device key.
            systemInfo.ExistDevice = WasApi.Instance.IsRegisteredDevice(SharedData.Instance.CurrentDeviceKey);

            return systemInfo;
        }

        /// <summary>
        /// 설치된 앱의 버전을 가져온다
        /// </summary>
        /// <returns></returns>
        public static string GetInstalledAppVersion()
        {
            try
            {
                // When the subkey is missing, key is null and GetValue throws; the catch logs it
                // and returns null, which GetCheckSystem turns into the localized version error. A
                // missing value converts to an empty string and is rejected the same way.
                using var key = Registry.CurrentUser.OpenSubKey("Software\\BelsaLor");
                string version = Convert.ToString(key.GetValue("Version"));
                LogUtil.Info(Logger, "Registry Version : {0}", version);

                return version;
            }
            catch (Exception e)
            {
                LogUtil.Error(Logger, e.Message, e);
            }

            return null;
        }

        /// <summary>
        /// 장치 정보 다시 가져오기
        /// </summary>
        public static void RefreshDeviceInfos()
        {
            string relayServerIp = null;
            int relayServerPort = 0;
            // The relay address is looked up from the router using this PC's device key, and it is
            // stored before the pings below use it.
            KMSCC.KMSClient.GetRelayServerInfo(EnvServer.Instance.RouterServerIp, EnvServer.Instance.RouterServerPort, SharedData.Instance.CurrentDeviceKey, ref relayServerIp, ref relayServerPort);

            SharedData.Instance.RelayServerIp = relayServerIp;
            SharedData.Instance.RelayServerPort = relayServerPort;

            SharedData.Instance.DeviceInfoDataMap = WasApi.Instance.DeviceProfileList();

            #region HostInfoDataMap 세팅

            Dictionary<string, HostInfoData> hostInfoDic = new Dictionary<string, HostInfoData>();

            foreach (var info in SharedData.Instance.DeviceInfoDataMap)
            {
                // A host is a device whose own key equals its host key. Blank host keys are
                // skipped, and only the first device for each host key is kept.
                if (info.Value.DeviceKey == info.Value.HostKey && !hostInfoDic.ContainsKey(info.Value.HostKey) 
                    && !string.IsNullOrWhiteSpace(info.Value.HostKey))
                {
                    var hostInfo = new HostInfoData()
                    {
                        HostKey = info.Value.HostKey,
                        HostLocalIp = info.Value.HostLocalIp,
                        HostLocalPort = info.Value.HostLocalPort,
                        HostNatIp = info.Value.HostNatIp,
                        HostNatPort = info.Value.HostNatPort
                    };

                    hostInfoDic.Add(hostInfo.HostKey, hostInfo);
                }
            }

            List<HostInfoData> hostInfoList = hostInfoDic.Keys.Select(hostInfoKey => hostInfoDic[hostInfoKey]).ToList();
            // The host map is rebuilt from scratch and filled in HostInfoData's sort order.
            hostInfoList.Sort();

            SharedData.Instance.HostInfoDataMap = new Dictionary<string, HostInfoData>();
            foreach (var hostInfo in hostInfoList)
            {
                SharedData.Instance.HostInfoDataMap.Add(hostInfo.HostKey, hostInfo);

            }

            #endregion

            // 장치에 대한 ping 테스트
            Observable.Start (() =>
            {
                // Observable.Start runs this at once on a background scheduler, so
                // RefreshDeviceInfos returns before any ping ends. AccountInfoData must be loaded
                // first; otherwise each ping throws inside the try and is only logged.
                foreach (var info in SharedData.Instance.GetHostDeviceInfoDataList())
                {
                    // A failed ping is logged and the other hosts are still pinged.
                    try
                    {
                        Api.Agent.AgentHelper.PingTest(SharedData.Instance.AccountInfoData.Email, info, SharedData.Instance.RelayServerIp, SharedData.Instance.RelayServerPort);
                    }
                    catch (Exception e)
                    {
                        LogUtil.Error(Logger, e.Message, e);
                    }
                }
            });

        }

        /// <summary>
        /// 계정 정보 다시 가져오기
        /// </summary>
        public static void RefreshAccountInfo()
        {
            SharedData.Instance.AccountInfoData = WasApi.Instance.AccountProfile();
        }

        /// <summary>
        /// Computers an account without premium may hold.
        /// </summary>
        public const int FreeComputerLimit = 2;

        /// <summary>
        /// The first screen after sign-in, as chosen by GetStartStep.
        /// </summary>
        public enum StartStep { Main, LimitDevice, Indexing }

        /// <summary>
        /// Signs in with this PC's device key and keeps the session key, DES-encrypted, where
        /// App.InitLoginSession reads it back.
        /// </summary>
        public static void Login(string email, string password)
        {
            var login = WasApi.Instance.Login(email, password, SharedData.Instance.CurrentDeviceKey);
            // File.Create truncates any earlier session file. The in-memory keys are set only
            // after the write succeeds, so a failed write leaves them unchanged.
            var sessionFile = EnvConfigCommon.Instance.CommonEnvFolder + @"\session.apikey";
            using (var writer = new System.IO.BinaryWriter(System.IO.File.Create(sessionFile)))
            {
                writer.Write(FileUtil.EncryptDES(login.ApiKey));
            }
            SharedData.Instance.ApiKey = login.ApiKey;
            WasApi.Instance.ApiKey = login.ApiKey;
        }

        /// <summary>
        /// After the account and devices are loaded: the main window when this PC is registered,
        /// else the device limit when a free account holds its computers already, else the
        /// indexing offer.
        /// </summary>
        public static StartStep GetStartStep()
        {
            if (SharedData.Instance.GetCurrentDeviceInfoData() != null)
                return StartStep.Main;
            // Example: an expired account with two host devices gets LimitDevice, while one with a
            // single host device gets Indexing. An unexpired account always gets Indexing when
            // this PC is not registered.
            if (SharedData.Instance.AccountInfoData.IsExpired && SharedData.Instance.GetHostDeviceInfoDataList().Count >= FreeComputerLimit)
                return StartStep.LimitDevice;
            return StartStep.Indexing;
        }

        /// <summary>
        /// Registers this PC as a host device of the account and reloads the devices.
        /// </summary>
        public static void RegistCurrentDevice()
        {
            var deviceKey = SharedData.Instance.CurrentDeviceKey;
            // RefreshDeviceInfos runs afterwards so the shared maps include the newly registered
            // device, which GetStartStep's check for this PC reads.
            WasApi.Instance.DeviceRegist(deviceKey, Environment.MachineName, DeviceKind.Windows, deviceKey, "", "");
            RefreshDeviceInfos();
        }
    }
}
