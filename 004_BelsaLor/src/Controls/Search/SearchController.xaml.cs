/*
 * A search screen control that runs searches through the agent API and switches which panels are
 * shown. Search box, condition and device changes set _resetFlag and call DoSearch. DoSearch
 * queries off the UI thread, and OnSearchNext or OnSearchError applies the outcome on the
 * dispatcher. Those handlers fill the result list, paging and summary, then clear the flag.
 * Notifications forward paging commands, toasts and account refreshes, while the left banner is
 * picked from the registered device kinds.
 */
using AppFramework.Notification;
using BelsaLor.Analytics;
using BelsaLor.Api.Agent;
using BelsaLor.Api.Agent.Model;
using BelsaLor.Api.Was.Model;
using BelsaLor.Controls.Device.Model;
using BelsaLor.Controls.Search.Model;
using BelsaLor.Enums;
using BelsaLor.Env;
using BelsaLor.Localization;
using BelsaLor.Utils;
using BelsaLor.Work;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using log4net;
using System.Reflection;

namespace BelsaLor.Controls.Search
{
	/// <summary>
	/// SearchController.xaml에 대한 상호 작용 논리
	/// </summary>
	public partial class SearchController : UserControl, INotificationObserver
	{
		/// <summary>
		/// Logger named after the declaring type, shared by every instance.
		/// </summary>
		private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		#region Enums

		/// <summary>
		/// Left pane states; SwapLeftSide shows exactly one of them.
		/// </summary>
		public enum LeftSideScreen  // Image, DeviceController
		{
			Banner,
			DeviceList
		}
		/// <summary>
		/// Main area states; SwapMain shows exactly one of these layouts.
		/// </summary>
		public enum MainScreen  // Grid
		{
			IndexingNotReady,
			LatestSearchKeyword,
			SearchResult
		}

        #endregion Enums

        #region Localize 
		/// <summary>
		/// Maps each state to its element; filled by InitSwapUi, so both swaps need it run first.
		/// </summary>
		private Dictionary<LeftSideScreen, UIElement> _leftSideScreen;
		private Dictionary<MainScreen, UIElement> _mainScreen;
		/// <summary>
		/// True means the next search is a new query: DoSearch then requests page 0 and
		/// OnSearchNext reinitializes paging. Both completion handlers clear it, so page changes
		/// keep the current page.
		/// </summary>
		private bool _resetFlag;
		/// <summary>
		/// Stays null if InitBanner failed, making a banner click only send the analytics event.
		/// </summary>
		private string _bannerUrl;

        #endregion Localize 

        #region Construct / Distruct / OnLoaded

		public SearchController()
		{
			InitializeComponent();
			// Runs after InitializeComponent because it stores the named XAML elements.
			InitSwapUi();
			InitBanner();
			

            // Every name registered here is dispatched in OnNotificationReceived.
            NotificationCenter.DefaultCenter.AddObserver(this, "changed_user_info");
            NotificationCenter.DefaultCenter.AddObserver(this, "toast_main");
            NotificationCenter.DefaultCenter.AddObserver(this, "env_close");

            // Paging commands are forwarded to SearchPagingControl.
            NotificationCenter.DefaultCenter.AddObserver(this, "command_next_page");
            NotificationCenter.DefaultCenter.AddObserver(this, "command_next_block");
            NotificationCenter.DefaultCenter.AddObserver(this, "command_last_page");
            NotificationCenter.DefaultCenter.AddObserver(this, "command_prev_page");
            NotificationCenter.DefaultCenter.AddObserver(this, "command_prev_block");
            NotificationCenter.DefaultCenter.AddObserver(this, "command_first_page");
			
		}

		private void SearchController_OnLoaded(object sender, RoutedEventArgs e)
		{
			// Chooses the first screens only once the control is loaded.
			DisplayFirst();
		}

        #endregion
		
		#region Event

        /// <summary>
		/// 검색 조건(키워드)이 변경되면 검색한다.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="keywordargs"></param>
		private void SearchBox_OnSearchKeyWordChanged(object sender, SearchKeyWordArgs keywordargs)
		{
			// Set before DoSearch so the new keyword starts from page 0.
			_resetFlag = true;
			DoSearch();
		}

		/// <summary>
		/// 검색 조건(조건)이 변경되면 검색한다.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private void SearchCondition_OnSearchConditionChanged(object sender, SearchConditionArgs args)
		{
			_resetFlag = true;
			DoSearch();
		}

        /// <summary>
		/// 최신 검색어(키워드) 클릭
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void SearchLatest_OnLatestSearchKeywordClick(object sender, LatestSearchKeywordArgs e)
		{
			SearchBox.SetSearchKeyWord(e.Keyword, true);
			// Marks the next search as a new query.
			_resetFlag = true;
		}

		private void SearchPagingControl_OnPageChange(object sender, PageChangeArgs e)
		{
			// Leaves _resetFlag untouched, so DoSearch requests SearchPagingControl.CurrentPage
			// and paging is not reinitialized.
			DoSearch();
		}

		/// <summary>
		/// 선택한 기기에 따른 파일형식 검색조건의 리스트 출력
		/// 검색을 수행한다.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private void LeftDevice_OnDeviceSelectionChanged(object sender, Device.Model.DeviceSelectionChangedArgs args)
		{
			_resetFlag = true;
			// File-type conditions follow the selected device kind and are updated before DoSearch
			// reads the condition values.
			SearchConditionControl.SetFileTypeConditionChange(args.SelectedItem.DeviceInfo.DeviceKind);
			DoSearch();
		}

		/// <summary>
		/// BANNER 클릭
		/// </summary>
		private void LeftBanner_OkClick(object sender, MouseButtonEventArgs e)
		{
			// Tracked even when no banner URL is set.
			GoogleAnalytics.Instance.TrackEventAsync("main", "banner", null, 0);
			if (_bannerUrl == null)
			{
				return;
			}

			WebUtil.OpenUrl(_bannerUrl);
		}

		#endregion
		#region INotificationObserver Members

		public void OnNotificationReceived(string notificationName, object sender, object userData)
		{
			// Null names are ignored.
			if (notificationName == null)
			{
				return;
			}

			if (notificationName.Equals("changed_user_info"))
			{
				// Refreshes account info off the UI thread; the subscriber only starts the work and
				// logs a failure.
				var task = Observable.Start(CommonWork.RefreshAccountInfo);

				// Completion is marshalled back to this control's dispatcher; success does
				// nothing, errors are only logged.
				task.ObserveOn(this)
					.Subscribe(unit => { }, exception => LogUtil.Error(Logger, exception.Message, exception));
			}
			else if (notificationName.Equals("toast_main"))
			{
				ShowToast(userData.ToString());
			}
            else if (notificationName.Equals("command_prev_page"))
            {
                SearchPagingControl.PrevPage();
            }
            else if (notificationName.Equals("command_next_page"))
            {
                SearchPagingControl.NextPage();
            }
            else if (notificationName.Equals("command_prev_block"))
            {
                SearchPagingControl.PrevBlock();
            }
            else if (notificationName.Equals("command_next_block"))
            {
                SearchPagingControl.NextBlock();
            }
            else if (notificationName.Equals("command_first_page"))
            {
                SearchPagingControl.FirstPage();
            }
            else if (notificationName.Equals("command_last_page"))
            {
                SearchPagingControl.LastPage();
            }
			else if (notificationName.Equals("env_close")) // 환경설정 창이 닫히는 이벤트
			{
                // Reports the result screen name if the search result layout is visible, else the
                // main screen name.
                GoogleAnalytics.Instance.TrackScreenAsync(_mainScreen[MainScreen.SearchResult].Visibility == Visibility.Visible ? "kl_scr_search_result" : "kl_scr_main");
			}
		}

		public void ShowToast(string msg)
		{
			ToastMessage.Text = msg;
			// The as cast yields null when the resource is not a Storyboard, and then no animation
			// runs.
			var storyboard = this.FindResource("ToastAnimationStoryboard") as Storyboard;
			if (storyboard != null)
			{
				storyboard.Begin();
			}
		}

		#endregion

		#region Swap Left

		/// <summary>
		/// 화면 전환 대상 엘리먼트 목록 초기화
		/// </summary>
		private void InitSwapUi()
		{
			_leftSideScreen = new Dictionary<LeftSideScreen, UIElement>();
			_mainScreen = new Dictionary<MainScreen, UIElement>();

			_leftSideScreen.Add(LeftSideScreen.Banner, LeftBanner);
			_leftSideScreen.Add(LeftSideScreen.DeviceList, LeftDevice);
			
            _mainScreen.Add(MainScreen.IndexingNotReady, LayoutIndexingNotReady);
			_mainScreen.Add(MainScreen.LatestSearchKeyword, LayoutLatestKeyword);
			_mainScreen.Add(MainScreen.SearchResult, LayoutSearchResult);
		}


		/// <summary>
		/// Screen Swap
		/// </summary>
		/// <param name="element">Screen</param>
		public void SwapLeftSide(LeftSideScreen element)
		{
			foreach (var c in _leftSideScreen)
			{
				// The matching element is made visible and all others collapsed.
				c.Value.Visibility = c.Key == element ? Visibility.Visible : Visibility.Collapsed;
			}
		}

		public void SwapMain(MainScreen element)
		{
			foreach (var c in _mainScreen)
			{
				c.Value.Visibility = c.Key == element ? Visibility.Visible : Visibility.Collapsed;
			}
		}

		public void DisplayFirst()
		{
			// The banner shows on start; the device list appears only after a search.
			SwapLeftSide(LeftSideScreen.Banner);
			// 검색 엔진 인덱싱 개선작업 이전 버전으로 최초로 실행할 경우
			if (SharedData.Instance.AppSetting.IsFirst)
			{
				// 안내창 
				SwapMain(MainScreen.IndexingNotReady);
				// Cleared and saved at once so the indexing notice appears on one start only.
				SharedData.Instance.AppSetting.IsFirst = false;
				SharedData.Instance.AppSetting.Save();
			}
			else
			{
				SwapMain(MainScreen.LatestSearchKeyword);
			}
		}

		public void DisplaySearch()
		{
			// Device list and result layout are shown after every search outcome, success or
			// error.
			SwapLeftSide(LeftSideScreen.DeviceList);
			SwapMain(MainScreen.SearchResult);
		}


		#endregion

		#region Search
        /// <summary>
        /// 검색을 수행한다.
        /// </summary>        
		public void DoSearch()
		{
			GoogleAnalytics.Instance.TrackEventAsync("search", "keyword", null, 0);
			// Hidden again in both OnSearchNext and OnSearchError.
			IndicatorWindow.ShowLoadingIndicator(this, Localize.s01_text_loading);

			// Read on the UI thread before the background work starts.
			var device = LeftDevice.SelectedDevice;

			var task = Observable.Start(() =>
			{                
				// Page argument: a new query sends 0, otherwise the current page; for example,
				// with _resetFlag false and CurrentPage 3, page 3 is requested.
				var data = new AgentApi(device).Search(SearchBox.SearchKeyword, device, SearchConditionControl.Range, SearchConditionControl.Sort, SearchConditionControl.StartDate, SearchConditionControl.EndDate, 1000, _resetFlag ? 0 : SearchPagingControl.CurrentPage, 10);            
				// Only the first result set is used; if the agent returns none, an empty one stands
				// for it.
				return data.FirstOrDefault() ?? new SearchResultData { Items = new List<SearchResultItemData>() };
			});

			// Exactly one of the two handlers runs on the dispatcher.
			task.ObserveOn(this)
				.Subscribe(OnSearchNext, OnSearchError);
		}

		private void OnSearchNext(SearchResultData data)
		{
			SearchResultList.SetSearchResultData(LeftDevice.SelectedDevice, data);

			IndicatorWindow.HideLoadingIndicator(this);

			// Only a new query resets paging, so moving between pages keeps the paging position.
			if (_resetFlag)
			{
				SearchPagingControl.Initialize();
			}
            int totalCount = data.TotalCount;
            SearchPagingControl.TotalCount = totalCount;
			// Paging shows only when there is a result; with TotalCount 0 it is collapsed and the
			// summary shows 0.
			SearchPagingControl.Visibility = totalCount > 0 ? Visibility.Visible : Visibility.Collapsed;
            SearchResultSummaryControl.SetSummary(LeftDevice.SelectedDevice.DeviceName, totalCount);
			DisplaySearch();
			
			// Cleared after the result is applied, so paging through results requests CurrentPage.
			_resetFlag = false;
		}

		private void OnSearchError(Exception e)
		{
            LogUtil.Error(Logger, e.Message, e);
            IndicatorWindow.HideLoadingIndicator(this);

			// Error path: the list shows its disconnected state, paging is hidden and the summary
			// count is 0.
			SearchResultList.SetDisconnect();
			SearchPagingControl.Visibility = Visibility.Collapsed;
			SearchResultSummaryControl.SetSummary(LeftDevice.SelectedDevice.DeviceName, 0);

			DisplaySearch();

			// Cleared here too, so a failed search does not leave the next page change acting as a
			// new query.
			_resetFlag = false;
		}


		#endregion
		#region Banner
		private void InitBanner()
		{
			try
			{
				// No mobile device gives the phone banner; mobile but no cloud service gives the
				// cloud banner; both give the phone banner.
				if (HasMobile() == false)
				{
					LeftBanner.Source = GetBannerImageSource("phone");
					_bannerUrl = GetBannerUrl("phone");
				}
				else if (HasCloud() == false)
				{
					LeftBanner.Source = GetBannerImageSource("cloud");
					_bannerUrl = GetBannerUrl("cloud");
				}
				else
				{
					LeftBanner.Source = GetBannerImageSource("phone");
					_bannerUrl = GetBannerUrl("phone");
				}
			}
			catch (Exception e)
			{
				// On failure the image stays unset and _bannerUrl stays null.
				LogUtil.Error(Logger, e.Message, e);
			}
		}

		private ImageSource GetBannerImageSource(string type)
		{
			// Relative resource path inside the BelsaLor assembly, completed with type and locale.
			var sb = new StringBuilder("/BelsaLor;component/Images/");
			if (type.Equals("phone"))
			{
				sb.Append("banner_phone_");
			}
			else if (type.Equals("cloud"))
			{
				sb.Append("banner_cloud_");
			}
			else
			{
				// Unknown types get no image.
				return null;
			}

			// A null locale gets the English image.
			var locale = LocaleUtil.GetInstalledLocale(); // ko, en
			if (locale != null)
			{
				locale = locale.ToLower(); // ko, en
			}

			// Example: locale "KO" is lowered to "ko", giving banner_phone_ko.png; any other
			// locale gives the en file.
			sb.Append("ko".Equals(locale) ? "ko" : "en");
			sb.Append(".png");

			return new BitmapImage(new Uri(sb.ToString(), UriKind.Relative));
		}

		private string GetBannerUrl(string type)
		{
			// A null locale becomes "en"; only "ko" gets the Korean links.
			var locale = LocaleUtil.GetInstalledLocale()?.ToLower() ?? "en"; // ko, en

			if (type.Equals("phone"))
			{
				if (locale.Equals("ko") == false)
				{
					return @"http://news.example/2015/08/while-away-from-office-your.html";
				}
				else
				{
					return @"http://blog.example/220461471995";
				}
			}
			else if (type.Equals("cloud"))
			{
				if (locale.Equals("ko") == false)
				{
					return @"http://news.example/2015/10/how-to-search-multiple-devices-at-once.html";
				}
				else
				{
					return @"http://blog.example/220510726764";
				}
			}


			// Unknown types get no URL.
			return null;
		}

		private bool HasMobile()
		{
			// Mobile means any registered Android or iPhone device.
			return SharedData.Instance.GetAllDeviceInfoDataList().Any(deviceInfo => deviceInfo.DeviceKind == DeviceKind.Android || deviceInfo.DeviceKind == DeviceKind.Iphone);
		}

		private bool HasCloud()
		{
			// Cloud means any registered Dropbox, Google Drive, Evernote or IMAP account.
			return SharedData.Instance.GetAllDeviceInfoDataList().Any(deviceInfo => deviceInfo.DeviceKind == DeviceKind.Dropbox || deviceInfo.DeviceKind == DeviceKind.GoogleDrive || deviceInfo.DeviceKind == DeviceKind.Evernote || deviceInfo.DeviceKind == DeviceKind.Imap);
		}
		#endregion
	}
}
