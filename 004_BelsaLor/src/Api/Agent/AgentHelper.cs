/*
 * Builds a KMSClient for a host or device over one of three routes: a local address, a NAT
 * address, or the relay server addressed by the user's email plus the host or device key.
 * Relay-only server mode always takes the relay route. Otherwise the route comes from the stored
 * ConType, unless a ping is requested. When pinging, PingTest probes the local address and then
 * the relay, and writes the result back onto the host or device, so later calls without a ping
 * reuse it. The short overloads fill the email and relay endpoint from SharedData, and
 * GetErrorMessage turns agent error codes into localized text.
 */
using System;
using BelsaLor.Env;
using BelsaLor.Enums;
using System.Reflection;
using KMSCC;
using BelsaLor.Localization;
using BelsaLor.Model;
using BelsaLor.Utils;
using log4net;

namespace BelsaLor.Api.Agent
{
    public static class AgentHelper
    {
        #region Fields
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Timeout passed to the relay probe. The local probe uses the shorter literal 2000
        /// instead.
        /// </summary>
        private const int PingTimeOut = 10000;
        #endregion
        #region Methods - GetAgent
        /// <summary>
        ///     Agent의 핑체크로 연결방식을 결정한다.
        /// </summary>
        /// <param name="email"> USER_NAME </param>
        /// <param name="hostInfo"> KMS Host Info </param>
        public static KMSClient GetAgent(string email, string relayServerIp, int relayServerPort, HostInfoData hostInfo, bool ping = false)
        {
            // Null is the only failure signal. Any exception, including one thrown by the ping
            // probes, is logged and swallowed, and a None or unmatched route also ends in null.
            try
            {
                // Relay-only mode returns before any ping, so hostInfo.ConType and IsConnect are
                // left as they were.
                if (EnvServer.Instance.IsOnlyRelay)
                {
                    return new KMSClient(relayServerIp, relayServerPort, email, hostInfo.HostKey);
                }

                // PingTest yields only Local, Relay or None, and None falls to the default case
                // and returns null.
                if (ping)
                {
                    switch (PingTest(email, hostInfo, relayServerIp, relayServerPort))
                    {
                        case AgentConType.Local:
                            return new KMSClient(hostInfo.HostLocalIp, hostInfo.HostLocalPort);
                        case AgentConType.Nat:
                            return new KMSClient(hostInfo.HostNatIp, hostInfo.HostNatPort);
                        case AgentConType.Relay:
                            return new KMSClient(relayServerIp, relayServerPort, email, hostInfo.HostKey);
                        default:
                            return null;
                    }
                }

                // Without a ping the cached route is used as is. For example, ConType Nat connects
                // straight to HostNatIp:HostNatPort without probing.
                switch (hostInfo.ConType)
                {
                    case AgentConType.None:
                        // An unknown route triggers exactly one probing pass. The ping branch
                        // never recurses, so a host that is still unreachable ends as null rather
                        // than looping.
                        return GetAgent(email, relayServerIp, relayServerPort, hostInfo, true);
                    case AgentConType.Local:
                        return new KMSClient(hostInfo.HostLocalIp, hostInfo.HostLocalPort);
                    case AgentConType.Nat:
                        return new KMSClient(hostInfo.HostNatIp, hostInfo.HostNatPort);
                    case AgentConType.Relay:
                        return new KMSClient(relayServerIp, relayServerPort, email, hostInfo.HostKey);
                    default:
                        return null;
                }
            }
            catch (Exception e)
            {
                LogUtil.Error(Logger, e.Message, e);
                return null;
            }
        }

        /// <summary>
        ///     Agent의 핑체크로 연결방식을 결정한다.
        /// </summary>
        /// <param name="email"> USER_NAME </param>
        /// <param name="deviceInfo"> KMS Host Info </param>
        public static KMSClient GetAgent(string email, string relayServerIp, int relayServerPort, Api.Was.Model.DeviceInfoData deviceInfo, bool ping = false)
        {
            // Mirrors the host overload but reads the Device* address fields and DeviceKey. The
            // same null-on-failure and route-caching rules apply, with PingTest writing ConType
            // and Connect onto the device.
            try
            {
                if (EnvServer.Instance.IsOnlyRelay)
                {
                    return new KMSClient(relayServerIp, relayServerPort, email, deviceInfo.DeviceKey);
                }

                if (ping)
                {
                    switch (PingTest(email, deviceInfo, relayServerIp, relayServerPort))
                    {
                        case AgentConType.Local:
                            return new KMSClient(deviceInfo.DeviceLocalIp, deviceInfo.DeviceLocalPort);
                        case AgentConType.Nat:
                            return new KMSClient(deviceInfo.DeviceNatIp, deviceInfo.DeviceNatPort);
                        case AgentConType.Relay:
                            return new KMSClient(relayServerIp, relayServerPort, email, deviceInfo.DeviceKey);
                        default:
                            return null;
                    }
                }

                switch (deviceInfo.ConType)
                {
                    case AgentConType.None:
                        return GetAgent(email, relayServerIp, relayServerPort, deviceInfo, true);
                    case AgentConType.Local:
                        return new KMSClient(deviceInfo.DeviceLocalIp, deviceInfo.DeviceLocalPort);
                    case AgentConType.Nat:
                        return new KMSClient(deviceInfo.DeviceNatIp, deviceInfo.DeviceNatPort);
                    case AgentConType.Relay:
                        return new KMSClient(relayServerIp, relayServerPort, email, deviceInfo.DeviceKey);
                    default:
                        return null;
                }
            }
            catch (Exception e)
            {
                LogUtil.Error(Logger, e.Message, e);
                return null;
            }
        }

        /// <summary>
        ///     Agent의 핑체크로 연결방식을 결정한다.
        /// </summary>
        public static KMSClient GetAgent(Api.Was.Model.DeviceInfoData device, bool ping = false)
        {
            // Resolves the device to its owning host through HostKey and connects with the host
            // overload, so the device's own addresses and ConType are not consulted. This lookup
            // is outside any try, so its exceptions reach the caller.
            var host = SharedData.Instance.HostInfoDataMap[device.HostKey];

            return GetAgent(host, ping);
        }

        public static KMSClient GetAgent(HostInfoData host, bool ping = false)
        {
            // Email and relay endpoint are read from SharedData at call time, so they must be set
            // before any agent is requested.
            var agent = GetAgent(SharedData.Instance.AccountInfoData.Email, SharedData.Instance.RelayServerIp, SharedData.Instance.RelayServerPort, host, ping);
            return agent;
        }

        /// <summary>
        /// Probes the local address before the relay, so a host reachable both ways is marked
        /// Local. Each outcome is stored on host.ConType and IsConnect. If both probes fail, the
        /// host gets None with IsConnect false.
        /// </summary>
        public static AgentConType PingTest(string email, HostInfoData host, string relayServerIp, int relayServerPort)
        {
            if (KMSClient.PingEx(host.HostLocalIp, host.HostLocalPort, host.HostKey, 2000))
            {
                ConnectionHostLog(AgentConType.Local, host);
                host.IsConnect = true;
                return host.ConType = AgentConType.Local;
            }

            if (KMSClient.PingEx(relayServerIp, relayServerPort, email, host.HostKey, PingTimeOut))
            {
                ConnectionHostLog(AgentConType.Relay, host);
                host.IsConnect = true;
                return host.ConType = AgentConType.Relay;
            }

            host.IsConnect = false;
            return host.ConType = AgentConType.None;
        }

        /// <summary>
        /// Device counterpart of the host probe. It uses the same order, probes DeviceLocalIp/Port
        /// and DeviceKey, and sets Connect.
        /// </summary>
        public static AgentConType PingTest(string email, Api.Was.Model.DeviceInfoData device, string relayServerIp, int relayServerPort)
        {
            if (KMSClient.PingEx(device.DeviceLocalIp, device.DeviceLocalPort, device.DeviceKey, 2000))
            {
                ConnectionDeviceLog(AgentConType.Local, device);
                device.Connect = true;
                return device.ConType = AgentConType.Local;
            }

            if (KMSClient.PingEx(relayServerIp, relayServerPort, email, device.DeviceKey, PingTimeOut))
            {
                ConnectionDeviceLog(AgentConType.Relay, device);
                device.Connect = true;
                return device.ConType = AgentConType.Relay;
            }

            device.Connect = false;
            return device.ConType = AgentConType.None;
        }

        /// <summary>
        /// Logs the chosen route. The Relay line carries no IP or port, and None or any other value
        /// logs nothing.
        /// </summary>
        private static void ConnectionHostLog(AgentConType conType, HostInfoData hostInfo)
        {
            switch (conType)
            {
                case AgentConType.Local:
                    LogUtil.Info(Logger, "HostKey : {0}, ConType : {1}, IP : {2}, PORT : {3}", hostInfo.HostKey, conType, hostInfo.HostLocalIp, hostInfo.HostLocalPort);
                    break;
                case AgentConType.Nat:
                    LogUtil.Info(Logger, "HostKey : {0}, ConType : {1}, IP : {2}, PORT : {3}", hostInfo.HostKey, conType, hostInfo.HostNatIp, hostInfo.HostNatPort);
                    break;
                case AgentConType.Relay:
                    LogUtil.Info(Logger, "HostKey : {0}, ConType : {1}", hostInfo.HostKey, conType);
                    break;
            }
        }

        /// <summary>
        /// Same log format as ConnectionHostLog, applied to a device. None logs nothing.
        /// </summary>
        private static void ConnectionDeviceLog(AgentConType conType, Api.Was.Model.DeviceInfoData deviceInfo)
        {
            switch (conType)
            {
                case AgentConType.Local:
                    LogUtil.Info(Logger, "HostKey : {0}, ConType : {1}, IP : {2}, PORT : {3}", deviceInfo.HostKey, conType, deviceInfo.HostLocalIp, deviceInfo.HostLocalPort);
                    break;
                case AgentConType.Nat:
                    LogUtil.Info(Logger, "HostKey : {0}, ConType : {1}, IP : {2}, PORT : {3}", deviceInfo.HostKey, conType, deviceInfo.HostNatIp, deviceInfo.HostNatPort);
                    break;
                case AgentConType.Relay:
                    LogUtil.Info(Logger, "HostKey : {0}, ConType : {1}", deviceInfo.HostKey, conType);
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Unwraps the exception's ErrorCode and delegates to the int overload.
        /// </summary>
        public static string GetErrorMessage(KMSException e)
        {
            return GetErrorMessage(e.ErrorCode);
        }

        /// <summary>
        /// Looks up the resource key agent_error_{code}; for example, code 12 looks up
        /// agent_error_12. Non-empty text found there wins in every mode. If it is missing, test
        /// servers get the agent_error template filled with the raw code, and other servers get the
        /// generic s99_err_common text.
        /// </summary>
        public static string GetErrorMessage(int errCode)
        {
            var exceptionCode = string.Format("agent_error_{0}", errCode);
            var exceptionMessage = Localize.ResourceManager.GetString(exceptionCode);

            if (EnvServer.Instance.IsTest)
            {
                if (!string.IsNullOrEmpty(exceptionMessage))
                {
                    return exceptionMessage;
                }

                return string.Format(Localize.agent_error, errCode);
            }
            else
            {
                if (!string.IsNullOrEmpty(exceptionMessage))
                {
                    return exceptionMessage;
                }
            }

            return Localize.s99_err_common;
        }
    }
}
