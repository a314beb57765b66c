/*
 * Starts the bundled search engine executable at most once, passing the router server IP as its
 * only argument.
 */
using System;
using System.Diagnostics;
using System.IO;
using BelsaLor.Env;

namespace BelsaLor.Utils
{
    public class ProcessUtil
    {
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        
        /// <summary>
        /// 내부 검색 엔진 실행
        /// </summary>
        public static bool RunSearchEngine()
        {
            try
            {
                // Returns false without starting anything when a process with this name is already
                // running, when the executable is absent, or when any step throws. It returns true
                // only after Process.Start.
                Process[] proc_names = Process.GetProcessesByName("belsalorenginee");
                if (proc_names.Length > 0)
                    return false;

                string exePath = AppDomain.CurrentDomain.BaseDirectory + "\\GarviliaInternalSearch\\konanlinkenginee.exe";

                if (File.Exists(exePath))
                {
                    Process.Start(exePath, EnvServer.Instance.RouterServerIp);
                    return true;
                }
            }
            catch (Exception e)
            {
                LogUtil.Error(Logger, e.Message, e);
            }
            return false;
        }
    }
}
