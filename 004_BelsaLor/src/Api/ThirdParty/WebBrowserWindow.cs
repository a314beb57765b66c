/*
 * Supplies a WPF window base that puts a hosted WebBrowser's underlying browser control into
 * silent mode, so that it does not show its own dialog boxes such as script error prompts.
 * SetSilent reaches that control through the loaded document's COM service provider and sets
 * Silent through late-bound IDispatch. HideScriptErrors instead uses reflection to read a
 * non-public field of the WPF WebBrowser. Both methods return without effect when the object they
 * need is absent.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;

namespace BelsaLor.Api.ThirdParty
{
    public class WebBrowserWindow : Window
    {
        /// <summary>
        /// COM interop declaration keyed by its interface GUID, so the document object can be cast
        /// to it with "as".
        /// </summary>
        [ComImport, Guid("6D5140C1-7436-11CE-8034-00AA006009FA"),
         InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IOleServiceProvider
        {
            /// <summary>
            /// PreserveSig makes a failure come back as the returned HRESULT instead of an
            /// exception; the caller ignores it and only checks whether the out object is null.
            /// </summary>
            [PreserveSig]
            int QueryService([In] ref Guid guidService, [In] ref Guid riid,
                [MarshalAs(UnmanagedType.IDispatch)] out object ppvObject);
        }

        public static void SetSilent(WebBrowser browser, bool silent)
        {
            if (browser == null)
                throw new ArgumentNullException("browser");

            // get an IOleServiceProvider
            IOleServiceProvider sp = browser.Document as IOleServiceProvider;
            if (sp != null)
            {
                Guid IID_IWebBrowserApp = new Guid("0002DF05-0000-0000-C000-000000000046");
                Guid IID_IWebBrowser2 = new Guid("D30C1661-CDAF-11d0-8A3E-00C04FC9E26E");

                object webBrowser;
                sp.QueryService(ref IID_IWebBrowserApp, ref IID_IWebBrowser2, out webBrowser);
                if (webBrowser != null)
                {
                    // PutDispProperty performs an IDispatch property put on the COM object rather
                    // than a normal .NET property set.
                    webBrowser.GetType()
                        .InvokeMember("Silent", BindingFlags.Instance | BindingFlags.Public | BindingFlags.PutDispProperty,
                            null, webBrowser, new object[] { silent });
                }
            }
        }

        public void HideScriptErrors(WebBrowser wb, bool Hide)
        {
            // If the WPF WebBrowser has no instance field by this name, GetField gives null and
            // the method quietly returns.
            FieldInfo fiComWebBrowser = typeof(WebBrowser).GetField("_axIWebBrowser2", BindingFlags.Instance | BindingFlags.NonPublic);
            if (fiComWebBrowser == null) return;
            object objComWebBrowser = fiComWebBrowser.GetValue(wb);
            if (objComWebBrowser == null) return;

            objComWebBrowser.GetType().InvokeMember(
                "Silent", BindingFlags.SetProperty, null, objComWebBrowser, new object[] { Hide });
        }
    }
}
