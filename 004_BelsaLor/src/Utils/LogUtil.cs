using BelsaLor.Env;
using System;
using System.Windows;

namespace BelsaLor.Utils
{
    /// <summary>
    /// 로그 유틸
    /// </summary>
    public class LogUtil
    {
        /// <summary>
        /// 디버그 로그 출력
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="msg"></param>
        public static void Debug(log4net.ILog logger, string msg)
        {
            // Every method in this class checks the global IsEnableLog switch before calling
            // log4net. While it is false, nothing is written, at any level, even errors and fatal
            // messages.
            if (EnvConfigCommon.Instance.IsEnableLog == false)
                return;

            logger.Debug(msg);
        }

        /// <summary>
        /// 디버그 로그 출력
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="msg"></param>
        /// <param name="args"></param>
        public static void Debug(log4net.ILog logger, string msg, params object[] args)
        {
            // The format arguments are only applied after the switch check. A message and
            // arguments passed while logging is off cost nothing beyond the call itself.
            if (EnvConfigCommon.Instance.IsEnableLog == false)
                return;

            logger.DebugFormat(msg, args);
        }

        /// <summary>
        /// 인포 로그 출력
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="msg"></param>
        public static void Info(log4net.ILog logger, string msg)
        {
            if (EnvConfigCommon.Instance.IsEnableLog == false)
                return;

            logger.Info(msg);
        }

        /// <summary>
        /// 인포 로그 출력
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="msg"></param>
        /// <param name="args"></param>
        public static void Info(log4net.ILog logger, string msg, params object[] args)
        {
            if (EnvConfigCommon.Instance.IsEnableLog == false)
                return;

            logger.InfoFormat(msg, args);
        }

        /// <summary>
        /// 에러 로그 출력
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="msg"></param>
        /// <param name="e"></param>
        public static void Error(log4net.ILog logger, string msg, Exception e)
        {
            // Passing the exception as the second argument lets log4net record the stack trace,
            // not just the message text.
            if (EnvConfigCommon.Instance.IsEnableLog == false)
                return;

            logger.Error(msg, e);
        }

        /// <summary>
        /// 에러 로그 출력
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="msg"></param>
        public static void Error(log4net.ILog logger, string msg)
        {
            if (EnvConfigCommon.Instance.IsEnableLog == false)
                return;

            logger.Error(msg);
        }

        /// <summary>
        /// 에러 로그 출력
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="msg"></param>
        /// <param name="args"></param>
        public static void Error(log4net.ILog logger, string msg, params object[] args)
        {
            // A call of the form Error(logger, msg, e) binds to the Exception overload, not to
            // this params overload, because the exact type match wins.
            if (EnvConfigCommon.Instance.IsEnableLog == false)
                return;

            logger.ErrorFormat(msg, args);
        }

        /// <summary>
        /// 에러 로그 출력
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="msg"></param>
        public static void Fatal(log4net.ILog logger, string msg)
        {
            if (EnvConfigCommon.Instance.IsEnableLog == false)
                return;

            logger.Fatal(msg);
        }

        /// <summary>
        /// 에러 로그 출력
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="msg"></param>
        public static void Fatal(log4net.ILog logger, string msg, params object[] args)
        {
            // The msg is used as a composite format string. Literal braces in it must be doubled,
            // or DebugFormat, InfoFormat, ErrorFormat and FatalFormat will fail to format it.
            if (EnvConfigCommon.Instance.IsEnableLog == false)
                return;

            logger.FatalFormat(msg, args);
        }
    }
}
