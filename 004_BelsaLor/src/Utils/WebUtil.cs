namespace BelsaLor.Utils
{
    using System.Diagnostics;

    using BelsaLor.Env;

    public static class WebUtil
    {
        /// <summary>
        /// Opens a page in the browser: a full URL, or the name of one of the site's pages
        /// ("service", "privacy", "help").
        /// </summary>
        public static void OpenUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
                return;
            if (!url.Contains("://"))
                url = string.Format("{0}/{1}?lang={2}", EnvServer.Instance.WebDomain, url, SharedData.Instance.Lang);
            Process.Start(url);
        }
    }
}
