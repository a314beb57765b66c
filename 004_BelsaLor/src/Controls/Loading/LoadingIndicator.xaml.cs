/*
 * A loading overlay that shows a message while the client talks to the server, hiding the message
 * text when none is given.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace BelsaLor.Controls.Loading {
	/// <summary>
	/// LoadingIndicator.xaml에 대한 상호 작용 논리
	/// </summary>
	public partial class LoadingIndicator : UserControl, IIndicator {

		// 로딩관련 액션
		public event CancelDelegate Cancel;

		public LoadingIndicator() {
			InitializeComponent();
		}
		
		#region --- public property ---
		public Indicators IndicatorType { get; set; }
		#endregion

		#region --- public Method ---
		/**
		 * @brief	서버와 통신중인 메세지를 보여준다.
		 */
		public void SetMessage(string msg) {
			// Null or empty collapses the text block so it takes no layout space.
			Message.Visibility = String.IsNullOrEmpty(msg) ? Visibility.Collapsed : Visibility.Visible;
			Message.Text = msg;
		}

		public void SetProgress (int value)
		{
		}

		public void DoCancel () {
		}
		#endregion
	}
}
