using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Fennovan.JalsaVel.Pages
{
	using Fennovan.JalsaVel.Interop;
	using System;
	using System.Reflection;
	using System.Text;

	using Fennovan.JalsaVel.Reader;
	using Fennovan.JalsaVel.ViewModels;

	/// <summary>
	/// Interaction logic for LibraryBrowserPage.xaml
	/// </summary>
	public partial class LibraryBrowserPage : Page
	{
		private readonly static string[] s_urls;
		private readonly static StoreSignInManager s_storeSignInManager;
		private readonly int m_webViewNumber;

		// The cast of the browser object to its correct .net type (IHTMLDocument2) and the act of setting the Silent
		// property on that type cannot be done before the window has fully loaded, so set a flag to indicate that we
		// have already performed that operation -- and need not repeat it for every navigation event that occurs.
		private bool m_silentModeSet;

		public static StoreSignInManager StoreSignInManager
		{
			get
			{
				return s_storeSignInManager;
			}
		}

		public LibraryViewModel ViewModel
		{
			get
			{
				return MainGrid.DataContext as LibraryViewModel;
			}
		}

		/// <summary>
		/// Runs once, before the first page is created, so the URLs, sign-in manager and user agent
		/// are shared by every web view page.
		/// </summary>
		static LibraryBrowserPage()
		{
			s_urls = new[]
				         {
					         App.GetString("WebView0Url"),
					         App.GetString("WebView1Url")
				         };
			s_storeSignInManager = new StoreSignInManager();

			// Setup the user agent string for web pages shown in this panel.
			var userAgentSuffix = App.GetString("WebViewUserAgentSuffix");
			// An empty suffix leaves the browser's default user agent unchanged.
			if (string.IsNullOrEmpty(userAgentSuffix) == false)
			{
				SetupUserAgent(userAgentSuffix);
			}
		}

		public LibraryBrowserPage(int webViewNum)
		{
			InitializeComponent();

			// Check for valid parameter.
			if ((webViewNum < 0) || (webViewNum >= s_urls.Length))
			{
				throw new ArgumentOutOfRangeException("You should pick a webview within the range between 0 and " +
				                                      (s_urls.Length - 1) + ".");
			}
			m_webViewNumber = webViewNum;

			// Don't continue if the configured URL is null or empty.
			if (string.IsNullOrEmpty(s_urls[m_webViewNumber]))
			{
				throw new InvalidOperationException("You should never be able to instantiate a LibraryBrowserPage " +
				                                    "if its URL has not been defined.");
			}

			LibraryPage.ApplyImageBackground(Toolbar);

			BrowserPanel.Navigating += OnBrowserNavigating;

			// Enable the button that the user may use to go to a view of the other web view (just not to this one).
			if (IsWebViewActive(0) && (m_webViewNumber != 0))
			{
				WebView0Button.Visibility = Visibility.Visible;
			}
			if (IsWebViewActive(1) && (m_webViewNumber != 1))
			{
				WebView1Button.Visibility = Visibility.Visible;
			}
		}

		/// <summary>
		/// No range check here; callers must pass an index within s_urls.
		/// </summary>
		public static bool IsWebViewActive(int webViewNum)
		{
			return (string.IsNullOrEmpty(s_urls[webViewNum]) == false);
		}

		private void OnLibraryBrowserPageLoaded(object sender, RoutedEventArgs e)
		{
			// When this page has loaded, attempt to auto-signin on the store and navigate to the first source page
			// when that is complete.
			StoreSignInManager.NavigateWhenSignedIn(StartNavigation);
		}

		private void OnWebView0Click(object sender, RoutedEventArgs e)
		{
			// Don't re-navigate to the structure we are already showing (because we are already there).
			if (m_webViewNumber == 0)
			{
				return;
			}

			NavigationService.Navigate(new LibraryBrowserPage(0));
		}

		private void OnWebView1Click(object sender, RoutedEventArgs e)
		{
			// no point in re-navigating to the structure we are already showing (we are already there)
			if (m_webViewNumber == 1)
			{
				return;
			}
			NavigationService.Navigate(new LibraryBrowserPage(1));
		}

		private void OnLibraryClick(object sender, RoutedEventArgs e)
		{
			NavigationService.Navigate(App.Instance.LibraryPage);
		}

		public void OnBrowserNavigating(object sender, NavigatingCancelEventArgs e)
		{
			// This workaround seems to fix the issue of obj.Invoke and other JavaScript errors occurring on some
			// pages in the browser control.
			if (!m_silentModeSet)
			{
				m_silentModeSet = true;
				SuppressScriptErrors(sender as WebBrowser);
			}

			// First check if we got a fennovanlink. If yes then set cancel to true to not navigate the browser
			Uri uri = e.Uri;

			// Fennovan links are handled in the app and the browser navigation is cancelled;
			// otherwise a file-acquisition link is tried, and any other URL navigates normally.
			var cmd = FennovanLinkCommand.CreateInstance(uri.OriginalString, ViewModel, Dispatcher, true);
			if (cmd != null)
			{
				cmd.Execute();
				e.Cancel = true;
			}
			else
			{
				var fileAcquireCmd = new FennovanLinkFileAcquisitionCommand(uri.OriginalString, ViewModel, Dispatcher, true);
				if (fileAcquireCmd.Execute())
				{
					e.Cancel = true;
				}
			}
		}

		private void StartNavigation()
		{
			// The sign-in callback may arrive off the UI thread; the WebBrowser must be touched
			// through the Dispatcher.
			Dispatcher.Invoke(InnerStartNavigation);
		}

		private void InnerStartNavigation()
		{
			BrowserPanel.Navigate(s_urls[m_webViewNumber]);
			BrowserPanel.Focus();
		}

		private static void SetupUserAgent(string userAgentSuffix)
		{
			// determine size of buffer we will need
			var userAgentBufferSize = NativeCommandExecutor.GetUserAgentSize();
			if (userAgentBufferSize <= 0)
			{
				return;
			}

			// now determine if there is in fact a default user agent that we can reply on modifying.
			var userAgentBuffer = new StringBuilder(userAgentBufferSize + 2);
			NativeCommandExecutor.GetUserAgent(userAgentBuffer, userAgentBuffer.Capacity);
			// An empty result means there is no default agent to extend, so nothing is set.
			if (userAgentBuffer.Length <= 0)
			{
				return;
			}

			// construct our new user agent string
			var sb = new StringBuilder();
			sb.Append(userAgentBuffer);
			sb.Append(" ");
			sb.Append(userAgentSuffix);
			var newUserAgent = sb.ToString();

			// call to the native code to set the user agent
			NativeCommandExecutor.SetUserAgent(newUserAgent, newUserAgent.Length);
		}

		private void SuppressScriptErrors(WebBrowser wb)
		{
			if (wb == null)
			{
				return;
			}

			// Reads the private ActiveX browser field by reflection; if the field or its object is
			// absent the call is skipped silently and script errors stay visible.
			FieldInfo fieldInfo = typeof(WebBrowser).GetField("_axIWebBrowser2",
			                                                  BindingFlags.Instance | BindingFlags.NonPublic);
			if (fieldInfo != null)
			{
				object webBrowserObj = fieldInfo.GetValue(wb);
				if (webBrowserObj != null)
				{
					webBrowserObj.GetType().InvokeMember("Silent", BindingFlags.SetProperty, null, webBrowserObj,
					                                     new object[] { true });
				}
			}
		}
	}
}
