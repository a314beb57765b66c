/*
 * Shows a dialog whose browser posts a checkout form to PayPal's web endpoint, or its sandbox in
 * the test environment, and then watches the pages it loads. The constructor stores the premium
 * type, and the Loaded event then runs InitPayPal, which builds the form fields. Those fields
 * include return, notify and cancel URLs under the API domain and a JSON "custom" field.
 * GetPostData turns the fields into a form body. Navigation events track the SESSION query value.
 * Load events end the dialog with a DialogResult when a success or failure page appears.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Navigation;
using BelsaLor.Analytics;
using BelsaLor.Api.ThirdParty;
using BelsaLor.Env;
using BelsaLor.Enums;
using BelsaLor.Localization;
using BelsaLor.Work;
using BelsaLor.Controls.Message;

namespace BelsaLor.Dlg.Environment
{
    public partial class PayPalPaymentDlg : WebBrowserWindow
    {
        private const string PaymentPath = "v1/payment";
        
        /// <summary>
        /// With an ApiDomain of D, the result is "D/v1/payment/register_paypal.json". The two
        /// fields below follow the same pattern.
        /// </summary>
        private readonly string _returnUrl = string.Format("{0}/{1}/{2}", EnvServer.Instance.ApiDomain, PaymentPath,"register_paypal.json");
        private readonly string _notifyUrl = string.Format("{0}/{1}/{2}", EnvServer.Instance.ApiDomain, PaymentPath, "notify_paypal.json");
        private readonly string _cancelUrl = string.Format("{0}/{1}/{2}", EnvServer.Instance.ApiDomain, PaymentPath, "cancel_paypal.json");
        private readonly PremiumType _premiumType;

        /// <summary>
        /// Holds the first SESSION query value seen and stays null until a navigated URL carries
        /// one.
        /// </summary>
        private string _session;

        public PayPalPaymentDlg(PremiumType paymentType)
        {
            InitializeComponent();
            // Both silencing paths are applied, since either one may find nothing to act on.
            SetSilent(Browser, true);
            HideScriptErrors(Browser, true);
            _premiumType = paymentType;
        }

        private void PayPalPaymentDlg_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The form is posted only after loading, so _premiumType has already been set by the
            // constructor.
            InitPayPal();
        }

        private void InitPayPal()
        {
            string postUrl = EnvServer.Instance.IsTest ? "https://www.sandbox.paypal.com/cgi-bin/webscr" : "https://www.paypal.com/cgi-bin/webscr";
            
            // Serialized below into the "custom" form field; a yearly purchase gives JSON with the
            // email and "term":12.
            Dictionary<string, object> customData = new Dictionary<string, object>
                                                        {
                                                            {"email", SharedData.Instance.AccountInfoData.Email}
                                                        };

            Dictionary<string, object> postData = new Dictionary<string, object>
                                                                                {
                                                                                    {"cmd", "_xclick"},
                                                                                    {"charset", "UTF-8"},
                                                                                    {"currency_type", "USD"},
                                                                                    {"no_note", "1"},
                                                                                    {"no_shipping", "1"},
                                                                                    {"return", _returnUrl },
                                                                                    {"notify_url", _notifyUrl },
                                                                                    {"cancel_return", _cancelUrl },
                                                                                    {"business", EnvServer.Instance.IsTest ? "merchant-facilitator@shop.example" :"merchant@shop.example" }
                                                                                };

            // Only these two types add item_name, amount and term; any other value still posts the
            // form without them.
            switch (_premiumType)
            {
                case PremiumType.Premium1Year:
                    postData.Add("item_name", string.Format("BelsaLor 1 year"));
                    postData.Add("amount", "19.99");
                    customData.Add("term", 12);
                    break;
                case PremiumType.Premium1Month:
                    postData.Add("item_name", string.Format("BelsaLor 1 month"));
                    postData.Add("amount", "1.99");
                    customData.Add("term", 1);
                    break;
            } 
            var serializer = new JavaScriptSerializer();
            string serializeCustomData = serializer.Serialize(customData);

            postData.Add("custom", serializeCustomData);

            var data = GetPostData(postData);

            // Passes the encoded body as POST data, with a null target frame and a form-urlencoded
            // header.
            Browser.Navigate(postUrl, null,data, "Content-Type: application/x-www-form-urlencoded");
        }

        /// <summary>
        /// Joins pairs as key=value separated by "&amp;" in the dictionary's enumeration order,
        /// with each value in its string form. For example, cmd/_xclick and no_note/1 become
        /// "cmd=_xclick&amp;no_note=1". An empty dictionary yields null, so no body is sent.
        /// </summary>
        private byte[] GetPostData(Dictionary<string, object> data)
        {
            string dataString = null;
            foreach (var keyValuePair in data)
            {
                if (dataString == null)
                {
                    dataString = string.Format("{0}={1}", keyValuePair.Key,keyValuePair.Value);
                }
                else
                {
                    dataString += string.Format("&{0}={1}", keyValuePair.Key, keyValuePair.Value);
                }
            }

            // Encoding.Default is the system's active ANSI code page, not necessarily the UTF-8
            // named in the charset field.
            return dataString == null ? null : Encoding.Default.GetBytes(dataString);
        }

        private void WebBrowser_OnNavigated(object sender, NavigationEventArgs e)
        {
            // A URL without a query gives an empty collection, so the SESSION lookup is null and
            // nothing happens.
            NameValueCollection parameters = HttpUtility.ParseQueryString(e.Uri.Query);
            
            if (parameters["SESSION"] != null)
            {
                string newSession = parameters["SESSION"];
                // The first SESSION value is only recorded. A later navigation with the same value
                // is ignored.
                if (_session == null)
                {
                    _session = newSession;
                    return;
                } 
                if (!_session.Equals(newSession))
                {
                    // A changed session value removes the window's title bar and border.
                    WindowStyle = WindowStyle.None;
                }
            }
        }

        private void WebBrowser_OnLoadCompleted(object sender, NavigationEventArgs e)
        {
            var url = e.Uri.AbsoluteUri;

            // A substring test on the full absolute URL, so the page name anywhere in the path or
            // query counts as a match.
            if (url.Contains("payment_success.jsp"))
            {
                GoogleAnalytics.Instance.TrackEventAsync("pay", "buy", "succedd");
                string toastString;
                // Expired accounts get "upgrade" wording and active ones get "extend" wording. Any
                // type other than monthly picks the yearly text.
                if (SharedData.Instance.AccountInfoData.IsExpired)
                {
                    toastString = _premiumType == PremiumType.Premium1Month ? Localize.s32_toast_upgrade_month : Localize.s33_toast_upgrade_year;
                }
                else
                {
                    toastString = _premiumType == PremiumType.Premium1Month ? Localize.s32_toast_extend_month : Localize.s33_toast_extend_year;
                }

                MsgBox.Show(toastString);
                // The account is refreshed after the toast and before the dialog result is set and
                // the window closes.
                CommonWork.RefreshAccountInfo();

                DialogResult = true;
                Close();
            }
            else if (url.Contains("payment_fail.jsp"))
            {
                GoogleAnalytics.Instance.TrackEventAsync("pay", "buy", "fail");
                // The failure result is set before the message is shown. The message wording again
                // depends on whether the account has expired.
                DialogResult = false;
                MsgBox.Show(SharedData.Instance.AccountInfoData.IsExpired ?Localize.s31_dialog_error_upgrade_failed: Localize.s31_dialog_error_extend_failed);
                Close();
            }
        }
    }
}
