/*
 * Recognizes exceptions that mean an account's authorization has expired and leads the user
 * through re-authentication. Handling checks, in order, a Dropbox 401, an Evernote AUTH_EXPIRED
 * code, IMAP invalid credentials and a Google token response exception found as the inner
 * exception. Each match marks the device as OAuthExpire on the server, shows a modal
 * re-certification dialog and then refreshes the device list. Choosing to re-certify runs the
 * device's authentication flow, whose success sends the new token and an Indexing status to the
 * server in the background and then updates the local device item.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Reflection;

using log4net;

using S22.Imap;

using Google.Apis.Auth.OAuth2;
using Google.Apis.Util.Store;
using Google.Apis.Drive.v2;

using DropNet;
using DropNet.Exceptions;
using DropNet.Models;

using Evernote;
using Evernote.EDAM.Error;

using BelsaLor.Localization;
using BelsaLor.Api.Was;
using BelsaLor.Enums;
using BelsaLor.Api.Was.Model;
using BelsaLor.Tasks.Auth;

using BelsaLor.Controls.Message.Model;
using BelsaLor.Controls.Message;
using BelsaLor.Controls;
using System.Reactive.Linq;
using System.Windows.Threading;

namespace BelsaLor.Exceptions
{
    public class ThirdPartyApiExceptionHandler
    {
        protected static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Returns false for unrecognized exceptions, for recognized types carrying other error
        /// codes, and whenever any step throws, because the catch swallows everything; a null e or
        /// deviceInfo therefore also yields false.
        /// </summary>
        public static bool Handling(DependencyObject dependencyObject, DeviceInfoData deviceInfo, Exception e)
        {
            try
            {
                if (e is DropboxRestException)
                {
                    //1. 드랍박스인 경우
                    DropboxRestException dropBoxEx = e as DropboxRestException;

                    if (dropBoxEx.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        Utils.LogUtil.Info(Logger, "Dropbox expired");

                        #region 인덱스 실패로 상태만 변경
                        // The server status is updated before the dialog opens, so the device is
                        // already marked expired while the user decides; the device list is
                        // refreshed only after the dialog closes.
                        Api.Was.WasApi.Instance.UpdateIndexingStatus(deviceInfo.DeviceKey, DeviceIndexingStatus.OAuthExpire);

                        DoAutoExpireDlg(dependencyObject, deviceInfo);

                        Work.CommonWork.RefreshDeviceInfos();
                        #endregion
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (e is EDAMSystemException || e is EDAMUserException)
                {
                    //2. 에버노트 계정에서 토큰이 유효하지 않는 경우 reauth 띄우기
                    EDAMErrorCode errorCode = EDAMErrorCode.UNKNOWN;
                    // Both Evernote exception types expose ErrorCode, so whichever one was thrown
                    // supplies the code that is compared with AUTH_EXPIRED; any other code returns
                    // false.
                    if (e is EDAMSystemException)
                    {
                        errorCode = (e as EDAMSystemException).ErrorCode;
                    }
                    else if (e is EDAMUserException)
                    {
                        errorCode = (e as EDAMUserException).ErrorCode;
                    }

                    if (errorCode == EDAMErrorCode.AUTH_EXPIRED)
                    {
                        Utils.LogUtil.Info(Logger, "EverNote expired");

                        #region 인덱스 실패로 상태만 변경
                        Api.Was.WasApi.Instance.UpdateIndexingStatus(deviceInfo.DeviceKey, DeviceIndexingStatus.OAuthExpire);

                        DoAutoExpireDlg(dependencyObject, deviceInfo);

                        Work.CommonWork.RefreshDeviceInfos();
                        #endregion
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (e is InvalidCredentialsException) //3. Imap(메일) 인증이 안되면 auth 띄우기
                {
                    Utils.LogUtil.Info(Logger, "Imap expired");

                    #region 인덱스 실패로 상태만 변경
                    Api.Was.WasApi.Instance.UpdateIndexingStatus(deviceInfo.DeviceKey, DeviceIndexingStatus.OAuthExpire);

                    DoAutoExpireDlg(dependencyObject, deviceInfo);

                    Work.CommonWork.RefreshDeviceInfos();
                    #endregion
                }
                else if (e.InnerException is Google.Apis.Auth.OAuth2.Responses.TokenResponseException) //4. 구글드라이브 Token이 유효 하지 않을때 (새로고침 Token이 유효하지 않음)
                {
                    // Only the inner exception is inspected, so this case matches only when the
                    // token response exception arrives wrapped inside another exception.
                    Utils.LogUtil.Info(Logger, "GoogleDrive expired");

                    #region 인덱스 실패로 상태만 변경
                    Api.Was.WasApi.Instance.UpdateIndexingStatus(deviceInfo.DeviceKey, DeviceIndexingStatus.OAuthExpire);

                    DoAutoExpireDlg(dependencyObject, deviceInfo);

                    Work.CommonWork.RefreshDeviceInfos();
                    #endregion
                }
                else
                {
                    return false;
                }

            }
            catch
            {
                return false;
            }

            return true;
        }

        private static void DoAutoExpireDlg(DependencyObject dependencyObject, DeviceInfoData deviceInfo)
        {
            string title = Localize.s23_dialog_title_recertification;
            string text1 = string.Format(Localize.s23_dialog_text_certification_off, deviceInfo.DeviceName);
            string text2 = Localize.s23_dialog_text_need_recertification;

            // MsgBox.Show blocks until a button is chosen; re-certify maps to Yes and cancel maps
            // to No, and any result other than Yes closes the dialog without re-authenticating.
            MessageBoxResult result = MsgBox.Show(title, text1, text2, new List<MsgBoxButtonData>()
                                                                            {
                                                                                new MsgBoxButtonData(Localize.s19_btn_recertification, Controls.Message.Model.MsgBoxButtonColor.Orange, MessageBoxResult.Yes),
                                                                                new MsgBoxButtonData(Localize.s99_btn_cancel, Controls.Message.Model.MsgBoxButtonColor.Gray, MessageBoxResult.No)
                                                                            });
            if (result == MessageBoxResult.Yes)
            {
                DoReAuth(dependencyObject, deviceInfo);
            }
        }

        /// <summary>
        /// 토큰 재인증
        /// </summary>
        private static void DoReAuth(DependencyObject dependencyObject, DeviceInfoData item)
        {
            // The device kind selects which authentication flow the factory creates.
            Authentication authQ = BelsaLor.Tasks.Auth.Authentication.AuthenticationFactory.CreateAuthentication(item.DeviceKind);

            // 인증 성공시: 인증 토큰을 서버로 보냄
            authQ.AuthComplete += (s, e) =>
            {
                // The indicator is shown on the UI thread before the server calls start, and it is
                // hidden on both the success path and the error path.
                IndicatorWindow.ShowLoadingIndicator(dependencyObject, Localize.s01_text_loading);

                // Observable.Start runs the two server updates off the UI thread, and ObserveOn
                // then moves the completion and error callbacks to the dispatcher of
                // dependencyObject, which the indicator and message box need.
                Observable.Start(() =>
                {
                    Api.Was.WasApi.Instance.UpdateAuthKey(item.DeviceKey, e.AuthToken);
                    Api.Was.WasApi.Instance.UpdateIndexingStatus(item.DeviceKey, DeviceIndexingStatus.Indexing);

                    // The local item changes only after both server calls have returned; if either
                    // call throws, the item keeps its old key and status and the error callback
                    // runs instead.
                    item.AuthKey = e.AuthToken;
                    item.IndexingStatus = DeviceIndexingStatus.Indexing;

                }).ObserveOn(dependencyObject).Subscribe((unit) =>
                {
                    IndicatorWindow.HideLoadingIndicator(dependencyObject);
                }, exception =>
                {
                    Utils.LogUtil.Error(Logger, exception.Message, exception);
                    IndicatorWindow.HideLoadingIndicator(dependencyObject);
                    MsgBox.ShowWasError(exception);
                });
            };

            // 인증 실패시
            authQ.AuthFail += (o, args) =>
            {
                // Shows a fixed message without logging or touching the device status, which stays
                // OAuthExpire on the server.
                MsgBox.Show("재인증을 실패하였습니다");
            };

            // Both handlers are attached before Certify starts the flow, so they are already in
            // place whenever it reports the outcome.
            authQ.Certify();
        }
    }
}
