/*
 * Turns agent error codes into user-facing messages from the localized resources and can show them
 * in a message box. Lookup uses the key agent_error_{code}. Test mode falls back to a generic
 * message quoting the code, and other modes fall back to the caller's default or the common error
 * text.
 */
using System.Text;
using System.Windows;

using KMSCC;
using BelsaLor.Api.Was.Model;

namespace BelsaLor.Exceptions
{
    public class AgentApiExceptionHandler
    {
        public static void Handling(KMSException e, string defaultErrorMsg = null)
        {
            Controls.Message.MsgBox.Show(AgentApiExceptionHandler.GetErrorMessage(e, defaultErrorMsg));
        }

        public static string GetErrorMessage(KMSException e, string defaultErrorMSg = null)
        {
            // The common error text is already substituted here, so calls that start from a
            // KMSException never pass null as the default.
            return GetErrorMessage(e.ErrorCode, defaultErrorMSg ?? Localization.Localize.s99_err_common);
        }

        /// <summary>
        /// 에이전트 예외 메세지 처리
        /// </summary>
        /// <param name="errCode">에러코드</param>
        /// <param name="defaultErrorMSg">띄울 메시지</param>
        /// <returns>에이전트에 정의된 에러 메시지</returns>
        public static string GetErrorMessage(int errCode, string defaultErrorMSg = null)
        {
            string key = string.Format("agent_error_{0}", errCode);

            string errMsg = Localization.Localize.ResourceManager.GetString(key);

            // In test mode the defaultErrorMSg argument is ignored; e.g. code 1203 with no
            // agent_error_1203 resource yields agent_error formatted with 1203.
            if (Env.EnvServer.Instance.IsTest) // 테스트 모드이면
            {
                if (!string.IsNullOrEmpty(errMsg)) // 리소스에 있으면 원하는 메시지를 보여준다
                {
                    return errMsg;
                }
                else // 없으면 그냥 에러코드만 띄운다
                {
                    return string.Format(Localization.Localize.agent_error, errCode);
                }
            }
            else
            {
                string temp = defaultErrorMSg ?? Localization.Localize.s99_err_common;

                if (!string.IsNullOrEmpty(errMsg))
                {
                    return errMsg;
                }
                else
                {
                    return temp;
                }
            }
        }
    }
}
