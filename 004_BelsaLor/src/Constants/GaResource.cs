/*
 * Holds the string constants used for Google Analytics: the domain and tracking ID, then screen
 * names, event categories, event actions and event labels, grouped by the comments in the class.
 * The values, not the constant names, are the strings passed along, so renaming a constant changes
 * nothing outside the code, while editing a value changes the reported string. Being const, each
 * value is copied into calling code when it is compiled, so any other assembly that uses one must
 * be rebuilt after a value changes.
 */
namespace BelsaLor.Constants
{
    public class GaResource
    {
        // Domain Name
        public const string GoogleAnalyticsDomain = @"www.product-site.example";
        // Track ID
        public const string GoogleAnalyticsTrackId = @"UA-00000000-0";

        // Screen Name
        public const string ScInit = @"kl_scr_initializing";
        /// <summary>
        /// Screen names share the kl_scr_ prefix. ScTutorial5 holds the sign-up/sign-in screen
        /// name, not a tutorial step name.
        /// </summary>
        public const string ScTutorial1 = @"kl_scr_tutorial1";
        public const string ScTutorial2 = @"kl_scr_tutorial2";
        public const string ScTutorial3 = @"kl_scr_tutorial3";
        public const string ScTutorial4 = @"kl_scr_tutorial4";
        public const string ScTutorial5 = @"kl_scr_signup_signin";
        public const string ScIndexing = @"kl_scr_indexing";
        public const string ScLogin = @"kl_scr_signin";
        public const string ScSignUp = @"kl_scr_signup";
        public const string ScMain = @"kl_scr_main";
        public const string ScResetPassword = @"kl_scr_reset_passwword";
        public const string ScLimitDevice = @"kl_scr_upto_2computers";
        public const string ScSearchResult = @"kl_scr_search_result";
        public const string ScRecommendPremium = @"kl_scr_recommend_premium";
        public const string ScPremiumUpgrade = @"kl_scr_premium_upgade";
        public const string ScSettingDevice = @"kl_scr_settings_device";
        public const string ScSettingObject = @"kl_scr_settings_object";
        public const string ScSettingStatus = @"kl_scr_settings_status";
        public const string ScSettingAccount = @"kl_scr_settings_account";
        public const string ScSettingHistory = @"kl_scr_settings_history";
        public const string ScNotice = @"kl_scr_notice";
		public const string ScFileExplorer = @"kl_scr_file_explorer";

        // Category
        public const string CaSearch = @"search";
        /// <summary>
        /// Categories, actions and labels are plain lowercase words combined per event by the
        /// callers.
        /// </summary>
        public const string CaMain = @"main";
        public const string CaView = @"view";
        public const string CaDevice = @"device";
        public const string CaSetting = @"setting";
        public const string CaPay = @"pay";

        // Action - EventName
        public const string EventKeyword = @"keyword";
        public const string EventBanner = @"banner";
        public const string EventOpen = @"open";
        public const string EventDownload = @"download";
        public const string EventExplorer = @"explorer";
        public const string EventSelect = @"select";
        public const string EventRefresh = @"refresh";
        public const string EventDevice = @"device";
        public const string EventBuy = @"buy";

        // Label
        public const string LabelAdd = @"add";
        public const string LabelDelete = @"delete";
        public const string LabelSucceed = @"succedd";
        public const string LabelFail = @"fail";            
    }
}
