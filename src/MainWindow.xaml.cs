/*
 * Main launcher window, which makes sure the game client is installed and starts it from the
 * embedded web page. The constructor loads install paths from values under a current-user registry
 * key, or picks a drive and writes them. After the first render, InitLogic chooses between
 * downloading the client zip and showing the login page. The download runs on a worker thread: it
 * can resume a partial file, checks the MD5, unzips and retries on failure. Worker callbacks
 * update the UI through Dispatcher.Invoke, using delegates built in the constructor. When the
 * browser reaches the game-data URL, the window fetches login data, starts the game exe and hides
 * to the tray; a one-second timer shows the window again once the game exits.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Windows;
using System.Diagnostics;
using GameLauncher.File;
using static GameLauncher.Utility.Utils;
using GameLauncher.Version;
using Microsoft.Win32;
using System.Security.Cryptography;
using GameLauncher.Web;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Threading;
using GameLauncher.SdkLog;
using System.Threading;
using MessageBox = System.Windows.MessageBox;
using WebBrowser = System.Windows.Forms.WebBrowser;
using System.Windows.Forms;

namespace GameLauncher
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Set in InitLogic from VersionManager; GotoDownLoad refuses to start when it is empty.
		/// </summary>
		private string remoteUrlZip;
		private const string GB = "GB";
		private const string MB = "MB";
		private const string KB = "KB";
		private const string B = "B";
		private const string APP_REGISTRY_KEY_PATH = "SOFTWARE\\DranoroStudio\\CF8FenvitorGame";
		internal const string DOWNLOAD_FILE = "DOWNLOAD_FILE";
		internal const string EXE_FILE = "EXE_FILE";
		internal const string VERSION_FILE = "VERSION_FILE";
		internal const string WORK_FOLDER = "WORK_FOLDER";
		/// <summary>
		/// Counts retries across the recursive DoDownLoad calls; StartDownLoad resets it to 0.
		/// </summary>
		private int _tryCount;
		private InvokeMethod invokeReady;
		private InvokeMethod invokeShowLauncherUI;
		private InvokeMethod invokeUnZipping;
		private InvokeMethod invokeDownLoading;
		private InvokeMethod invokeClose;
		private InvokeProgressMethod invokeUnZipProgress;
		private InvokeProgressMethod invokeDownLoadProgress;
		/// <summary>
		/// Running byte total from OnProgress, drawn against maxDownLoadValue; it is reset to 0
		/// only after an MD5 mismatch.
		/// </summary>
		private long curDownLoadValue;
		/// <summary>
		/// Progress bar maximum, taken from the response ContentLength.
		/// </summary>
		private long maxDownLoadValue;
		private WebbrowserOnNewWindow webbrowserOnNew;
		/// <summary>
		/// Set when a game launch begins so further game-data navigations are ignored;
		/// ShowLauncherWindow clears it.
		/// </summary>
		private bool isTapServer;
		private Process _gameProcess;

		/// <summary>
		/// Picks the largest unit that size reaches and formats it with two decimals, e.g. 1572864
		/// is at least _mb (1048576), so it gives "1.50MB", while 500 gives "500B".
		/// </summary>
		internal string GetDiskUnit(long size)
		{
			if (size >= _gb)
				return ((float)size / _gb).ToString("f2") + GB;
			else if (size >= _mb)
				return ((float)size / _mb).ToString("f2") + MB;
			else if (size >= _kb)
				return ((float)size / _kb).ToString("f2") + KB;

			return size + B;
		}

		private void WriteKeyToRegistry(string driveLetter)
		{
			// Paths are built by plain concatenation, so driveLetter must already end with a
			// backslash, as DriveInfo.Name does (e.g. "D:\").
			string WORK_FOLDER_VALUE = driveLetter + @"Dranoro\CF8\CF8FenvitorGameClient";
			string DOWNLOAD_FILE_VALUE = driveLetter + @"Dranoro\CF8\CF8FenvitorGameClient.zip";
			string EXE_FILE_VALUE = driveLetter + @"Dranoro\CF8\CF8FenvitorGameClient\GameClient.exe";
			string VERSION_FILE_VALUE = driveLetter + @"Dranoro\CF8\CF8FenvitorGameClient\version.ini";
			RegistryKey rkey = Registry.CurrentUser;
			// CreateSubKey opens the key or creates it; each value is also copied into
			// registryDict, which all later path lookups read.
			rkey = rkey.CreateSubKey(APP_REGISTRY_KEY_PATH);
			if (rkey != null)
			{
				rkey.SetValue(WORK_FOLDER, WORK_FOLDER_VALUE);
				rkey.SetValue(DOWNLOAD_FILE, DOWNLOAD_FILE_VALUE);
				rkey.SetValue(EXE_FILE, EXE_FILE_VALUE);
				rkey.SetValue(VERSION_FILE, VERSION_FILE_VALUE);
				registryDict[WORK_FOLDER] = WORK_FOLDER_VALUE;
				registryDict[DOWNLOAD_FILE] = DOWNLOAD_FILE_VALUE;
				registryDict[EXE_FILE] = EXE_FILE_VALUE;
				registryDict[VERSION_FILE] = VERSION_FILE_VALUE;
				rkey.Close();
			}
		}

		/// <summary>
		/// 找到存储数据的盘符
		/// </summary>
		/// <returns></returns>
		private bool SearchRegistryKey()
		{
			// Copies every value under the key into registryDict and returns false when the key is
			// missing or empty, which makes the constructor choose a drive; Add throws on a
			// duplicate name, so the dictionary must be empty beforehand.
			using (RegistryKey rkey = Registry.CurrentUser.OpenSubKey(APP_REGISTRY_KEY_PATH))
			{
				if (rkey == null)
					return false;

				string[] values = rkey.GetValueNames();
				if (values == null)
					return false;
				if (values.Length == 0)
					return false;
				foreach (string name in values)
				{
					object value = rkey.GetValue(name);
					registryDict.Add(name, value);
				}
				return true;
			}
		}

		private void GotoDownLoad()
		{
			// Runs on the UI thread from InitLogic, so the one-second sleep holds the UI before
			// the check and the download start.
			this.DownLoadGrid.Visibility = Visibility.Visible;
			System.Threading.Thread.Sleep(1000);
			if (string.IsNullOrEmpty(remoteUrlZip))
			{
				System.Windows.MessageBox.Show("没有下载地址!");
				return;
			}
			this.StartDownLoad();
		}

		private void InitNotifyIcon()
		{
			// The icon stays hidden until HideTaskBar; clicking it goes through ShowWindow.
			this.notifyIcon.Visible = false;
			this.notifyIcon.Icon = GameLauncher.Properties.Resources.CFsanguo;
			this.notifyIcon.Text = "王者之师";
			this.notifyIcon.MouseClick += ShowWindow;
		}

		private void ShowWindow(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Tray clicks are ignored while a launched game is still running.
			if (_gameProcess != null)
				if (!_gameProcess.HasExited)
					return;

			ShowLauncherWindow();
		}

		private void ShowLauncherWindow()
		{
			this.notifyIcon.Visible = false;
			// Clearing this lets the next game-data navigation launch the game again.
			isTapServer = false;
			this.WindowState = WindowState.Normal;
			this.Show();
			this.webbrowserOnNew.ShowWB();
			this.Activate();
		}

		private readonly NotifyIcon notifyIcon = new NotifyIcon();

		long _gb = 1073741824;
		long _mb = 1048576;
		long _kb = 1024;
		private Dictionary<string, object> registryDict = new Dictionary<string, object>();
		private int _tryConnectCount = 3;//最大重连数
		private delegate void InvokeMethod();
		private delegate void InvokeProgressMethod(long maxValue, long value);
		/// <summary>
		/// Pages that OnNewWindowBeforeNewWindow opens inside the embedded browser; they are
		/// matched exactly with List.Contains.
		/// </summary>
		private List<string> builtInWebSiteUrl = new List<string>()
		{
			"http://wzzs.portal.example/mini/login.html",
			"http://wzzs.portal.example/mini/register.html",
			"http://wzzs.portal.example/mini/zonelist.html"
		};

		string gameDataUrl = "https://cf8pay.launcher.example/servlet/WelnoDorLoginServlet";
		public MainWindow()
		{
			InitializeComponent();
			InitNotifyIcon();
			invokeReady = new InvokeMethod(InvokeReady);
			invokeShowLauncherUI = new InvokeMethod(InvokeShowLauncherUI);
			invokeUnZipping = new InvokeMethod(InvokeUnZipping);
			invokeDownLoading = new InvokeMethod(InvokeDownLoading);
			invokeUnZipProgress = new InvokeProgressMethod(InvokeUnZipProgress);
			invokeDownLoadProgress = new InvokeProgressMethod(InvokeDownLoadProgress);
			invokeClose = new InvokeMethod(InvokeClose);
			// Only when no stored paths exist: try Disk.QueryUsableDisk, then Disk.CheckDisk. If
			// neither yields a drive, the constructor returns before the Loaded handlers are
			// attached.
			if (!SearchRegistryKey())
			{
				string driveLetterName = Disk.QueryUsableDisk();
				if (string.IsNullOrEmpty(driveLetterName))
				{
					DriveInfo driveInfo;
					Disk.CheckDisk(out driveInfo);
					if (driveInfo != null)
					{
						driveLetterName = driveInfo.Name;
					}
					else
					{
						MessageBox.Show("没有找到可用的(写入、读取、删除)数据的盘符或盘符可用空间小于1G空间!");
						return;
					}
				}
				registryDict.Clear();
				WriteKeyToRegistry(driveLetterName);
			}
			// Dragging with the left button moves the borderless window. Alt+F4 is swallowed, and
			// SystemKey is checked because Alt combinations report Key.System in Key.
			Loaded += (s, e) =>
			{
				MouseDown += (s1, e1) =>
				{
					if (e1.LeftButton == MouseButtonState.Pressed)
					{
						this.DragMove();
					}
				};
				KeyDown += (s2, e2) =>
				{
					if (Keyboard.Modifiers == ModifierKeys.Alt && e2.SystemKey == Key.F4)
						e2.Handled = true;
				};
			};
		}

		/// <summary>
		/// 进入启动页
		/// </summary>
		private void ShowLauncherUI()
		{
			this.DownLoadGrid.Visibility = Visibility.Hidden;
			this.LauncherGrid.Visibility = Visibility.Visible;
			this.webbrowserOnNew.ShowWB();
			//实际要展示的地址
			this.webbrowserOnNew.WB.Navigate(new Uri("http://wzzs.portal.example/mini/login.html"));
		}

		/// <summary>
		/// 下载文件
		/// </summary>
		private void StartDownLoad()
		{
			// Each fresh download starts with zero retries; the speed callback comes from the
			// worker and is marshalled to the label.
			_tryCount = 0;
			FileHelper.Instance.OnDownLoaderSpeed = speed => this.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() => label.Content = GetDiskUnit(speed) + "/s"));
			// The download runs off the UI thread; every UI change from it goes through
			// Dispatcher.Invoke.
			Thread thread = new Thread(DoDownLoad);
			thread.Start();
		}

		/// <summary>
		/// 获取zip文件的md5
		/// </summary>
		/// <param name="filePath"></param>
		/// <returns></returns>
		private string MD5Stream(string filePath)
		{
			// Hashes the whole file and returns lowercase hex without dashes, e.g. bytes AB 01
			// give "ab01", the form compared with GetZipHashCode.
			try
			{
				//根据全路径打开一个文件流
				using (FileStream file = System.IO.File.OpenRead(filePath))
				using (MD5 md5 = MD5.Create())
				{
					//计算器MD5值
					byte[] md5Info = md5.ComputeHash(file);
					file.Close();
					// 转换为16进制
					return BitConverter.ToString(md5Info).Replace("-", String.Empty).ToLower();
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
				throw ex;
			}
		}

		/// <summary>
		/// 下载、校验并解压游戏文件，出现异常时重试
		/// </summary>
		private void DoDownLoad()
		{
			// The unzip folder is deleted and recreated on every attempt, so extraction always
			// starts empty; the zip lives at a separate path and is kept.
			string target_folder = (string)registryDict[WORK_FOLDER];
			if (FileHelper.Instance.DirectoryIsExists(target_folder))
			{
				Directory.Delete(target_folder, true);
			}
			Directory.CreateDirectory(target_folder);//创建目录
			string zip_full_path = (string)registryDict[DOWNLOAD_FILE];
			FileStream localFileStream = null;
			HttpWebRequest httpWebRequest = null;
			HttpWebResponse httpWebResponse = null;
			Stream remoteStream = null;
			try
			{
				// 表示处理没有下载完成的文件
				if (FileHelper.Instance.FileIsExists(@zip_full_path))
				{
					// Append mode puts new bytes after what is already on disk, so an interrupted
					// download continues.
					localFileStream = new FileStream(@zip_full_path, FileMode.Append, FileAccess.Write);
				}
				httpWebRequest = (HttpWebRequest)WebRequest.Create(remoteUrlZip);
				//已经下载过了，而且文件的大小完全一样。
				if (localFileStream != null && VersionManager.Instance.GetZipFileSize() == localFileStream.Length)
				{
					// When sizes match, no request is sent and the code goes straight to the MD5
					// check.
					localFileStream.Close();
					localFileStream.Dispose();
					localFileStream = null;
				}
				else
				{
					httpWebRequest.Timeout = 10000;
					httpWebRequest.ReadWriteTimeout = 10000;
					if (localFileStream != null)
					{
						// Requests bytes from the current length to the end, so ContentLength is
						// only the remainder, e.g. 40 MB already on disk out of 100 MB gives 60
						// MB.
						httpWebRequest.AddRange(localFileStream.Length);
					}
					httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
					// ContentLength is -1 when the server does not send it; then no body is read
					// and the existing zip goes to the MD5 check.
					if (httpWebResponse.ContentLength > -1)
					{
						remoteStream = httpWebResponse.GetResponseStream();
						if (localFileStream != null)
						{
							//  判断用户下载 zip文件出现问题 获取上一次下载的zip的大小 避免出现maxDownLoadValue没有值 导致计算出错
							if (maxDownLoadValue == 0)
							{
								maxDownLoadValue = httpWebResponse.ContentLength;
							}
							FileHelper.Instance.DownLoadZipStream(remoteStream, localFileStream, httpWebResponse.ContentLength, OnProgress);
							// Cleared so the catch block does not close a stream already handed to
							// DownLoadZipStream.
							localFileStream = null;
						}
						else
						{
							maxDownLoadValue = httpWebResponse.ContentLength;
							FileHelper.Instance.DownLoadZip(remoteStream, httpWebResponse.ContentLength, OnProgress, zip_full_path);
						}
						ClientLogHelper.SendLog(20, 15001, "0", "0");
						remoteStream.Close();
						remoteStream.Dispose();
						httpWebResponse.Close();
					}
				}
				httpWebRequest.Abort();
				httpWebRequest = null;

				//  校验zip包的 md5值 是否相同
				bool correct_md5 = VersionManager.Instance.GetZipHashCode().Equals(MD5Stream(zip_full_path));
				// On a mismatch the zip is deleted and progress reset before retrying. Since
				// _tryCount++ compares the old value, attempts at counts 0, 1 and 2 retry, and the
				// one at 3 closes the window.
				if (correct_md5)
				{
					FileHelper.Instance.UnZip(zip_full_path, FileHelper.Instance.AppendFileDirectorySeparatorChar(target_folder), OnUnZip);
				}
				else
				{
					FileHelper.Instance.FileDelete((string)registryDict[DOWNLOAD_FILE]);
					MessageBox.Show("游戏程序 Zip文件 MD5校验失败!!");
					Thread.Sleep(2000);
					curDownLoadValue = 0;
					if (_tryCount++ >= _tryConnectCount)
					{
						MessageBox.Show("已超出最大重连次数，请重新打开应用程序！");
						// Close must run on the UI thread, hence Dispatcher.Invoke from this
						// worker thread.
						this.Dispatcher.Invoke(DispatcherPriority.Send, invokeClose);
						return;
					}
					DoDownLoad();
				}
			}
			catch (Exception)
			{
				if (remoteStream != null)
				{
					remoteStream.Close();
					remoteStream.Dispose();
					remoteStream = null;
				}
				if (httpWebResponse != null)
				{
					httpWebResponse.Close();
					httpWebResponse = null;
				}
				if (httpWebRequest != null)
				{
					httpWebRequest.Abort();
					httpWebRequest = null;
				}
				if (localFileStream != null)
				{
					localFileStream.Close();
					localFileStream.Dispose();
					localFileStream = null;
				}
				// Streams are released first; then the method retries after two seconds, showing
				// e.g. "1/3", until _tryCount reaches _tryConnectCount.
				if (_tryCount >= _tryConnectCount)
				{
					#region 跳开 下载遇到异常 则二次重下载
					MessageBox.Show("已超出最大重连次数，请重新打开应用程序！");
					this.Dispatcher.Invoke(DispatcherPriority.Send, invokeClose);
					return;
					#endregion
				}
				_tryCount++;
				MessageBox.Show(string.Format("出现异常!尝试重连接:{0}/{1}", _tryCount, _tryConnectCount));
				if (_tryCount <= _tryConnectCount)
				{
					Thread.Sleep(2000);
					DoDownLoad();
				}
			}
		}

		#region DelegateInvoke
		/// <summary>
		/// These handlers run on the UI thread, called through Dispatcher.Invoke from worker
		/// callbacks.
		/// </summary>
		private void InvokeClose()
		{
			this.Close();
		}
		private void InvokeReady()
		{
			label.Content = "准备完成!";
			ClientLogHelper.SendLog(40, 15001, "0", "0");
		}
		private void InvokeShowLauncherUI()
		{
			ShowLauncherUI();
		}
		private void InvokeUnZipping()
		{
			string finishStr = "正在解压微端，请稍后...";
			// OnUnZip calls this for every entry, so the log is sent only the first time the text
			// changes.
			if (!textBlock.Text.Equals(finishStr))
			{
				ClientLogHelper.SendLog(30, 15001, "0", "0");
			}
			textBlock.Text = finishStr;
		}
		private void InvokeUnZipProgress(long maxValue, long value)
		{
			bar1.Maximum = maxValue;
			bar1.Value = value;
		}
		private void InvokeDownLoading()
		{
			textBlock.Text = "正在下载微端，请稍后...";
		}
		private void InvokeDownLoadProgress(long maxValue, long value)
		{
			bar1.Maximum = maxValue;
			bar1.Value = value;
		}
		#endregion

		/// <summary>
		/// When currentValue equals maxValue, extraction is complete: the zip is deleted, "ready"
		/// shows, and after a one-second wait on the worker the launcher page opens. Otherwise the
		/// bar is updated.
		/// </summary>
		private void OnUnZip(long currentValue, long maxValue, string entityName)
		{
			if (currentValue == maxValue)
			{
				FileHelper.Instance.FileDelete((string)registryDict[DOWNLOAD_FILE]);
				this.Dispatcher.Invoke(DispatcherPriority.Render, invokeReady);
				System.Threading.Thread.Sleep(1000);
				this.Dispatcher.Invoke(DispatcherPriority.Render, invokeShowLauncherUI);
				return;
			}
			this.Dispatcher.Invoke(DispatcherPriority.Render, invokeUnZipping);
			this.Dispatcher.Invoke(DispatcherPriority.Render, invokeUnZipProgress, maxValue, currentValue);
		}

		private void OnProgress(long cv, long mv)
		{
			// cv is summed as an increment, while the bar maximum stays maxDownLoadValue.
			curDownLoadValue += cv;
			this.Dispatcher.Invoke(DispatcherPriority.Render, invokeDownLoading);
			this.Dispatcher.Invoke(DispatcherPriority.Render, invokeDownLoadProgress, maxDownLoadValue, curDownLoadValue);
		}

		/// <summary>
		/// 启动游戏
		/// </summary>
		/// <param name="arguments"></param>
		/// <returns></returns>
		private Process StartGame(Dictionary<string, string> arguments)
		{
			Process process = new Process();
			// Windowed mode sized to the desktop minus the taskbar, followed by key=value& pairs
			// and a fixed closing pair list, e.g. {uid:5} gives "... uid=5&gkey=...".
			string screenParm = string.Format("-screen-fullscreen 0 -screen-width {0} -screen-height {1} ", DpiArea.Desktop.Width, DpiArea.Desktop.Height - DpiArea.TaskBarHeight);
			StringBuilder sb = new StringBuilder(2048);
			sb.Append(screenParm);
			foreach (KeyValuePair<string, string> item in arguments)
			{
				sb.Append(item.Key + "=" + item.Value + "&");
			}
			sb.Append("gkey=wzzs&isBrowser=false");
			string fileName = (string)registryDict[EXE_FILE];
			process.StartInfo.FileName = fileName;
			process.StartInfo.UseShellExecute = true;
			process.StartInfo.Arguments = sb.ToString();
			process.Start();
			return process;
		}

		private void WindowClosed(object sender, EventArgs e)
		{
			// Terminates the whole process, which also stops a download thread that is still
			// running.
			Process localProcess = Process.GetCurrentProcess();
			if (localProcess != null)
			{
				localProcess.Kill();
			}
		}

		/// <summary>
		/// ContentRendered handler. It downloads when the exe or version file is missing or
		/// CheckVersion asks for an update, otherwise it shows the launcher page; the game-watch
		/// timer starts either way.
		/// </summary>
		private void InitLogic(object sender, EventArgs e)
		{
			string fileName = (string)registryDict[EXE_FILE];
			string versionFile = (string)registryDict[VERSION_FILE];
			remoteUrlZip = VersionManager.Instance.GetDownLoadURL();
			if (FileHelper.Instance.FileIsExists(fileName) && FileHelper.Instance.FileIsExists(versionFile))
			{
				//暂时开始直接跳过
				if (VersionManager.Instance.SkipVersion)
				{
					ShowLauncherUI();
				}
				else
				{
					string tempVersion = string.Empty;
					bool flag = VersionManager.Instance.CheckVersion(versionFile, ref tempVersion);
					ClientLogHelper.SendLog(11, 15001, "0", "0", remoteUrlZip + "-" + tempVersion);
					if (flag)//若是需要重新下载就重新下载
					{
						GotoDownLoad();
					}
					else
					{
						ShowLauncherUI();
					}
				}
			}
			else
			{
				GotoDownLoad();
			}
			TickHandler();
		}

		/// <summary>
		/// 检测游戏进程
		/// </summary>
		private void TickHandler()
		{
			// Ticks on the UI thread each second; once the game exits, it clears _gameProcess and
			// shows the window again.
			DispatcherTimer timer = new DispatcherTimer();
			timer.Interval = TimeSpan.FromMilliseconds(1000);
			timer.Tick += new EventHandler((object sender, EventArgs e) =>
			{
				if (_gameProcess != null)
				{
					if (_gameProcess.HasExited)
					{
						if (_gameProcess != null)
						{
							_gameProcess = null;
						}
						ShowLauncherWindow();
					}
				}
			});
			timer.Start();
		}

		private bool _isStart = false;

		private void WBReplace()
		{
			// Guards against building a second browser if Loaded fires again.
			if (!_isStart)
			{
				webbrowserOnNew = new WebbrowserOnNewWindow(new WebBrowser(), IEcontainer);
				webbrowserOnNew.InitialShow();
				webbrowserOnNew.NewNavigate += OnNewNavigate;
				webbrowserOnNew.BeforeNewWindow += OnNewWindowBeforeNewWindow;
				_isStart = true;
			}
		}

		/// <summary>
		/// Only navigations to the game-data URL are handled; appending "&amp;format=json" assumes
		/// that URL already carries a query string.
		/// </summary>
		void OnNewNavigate(WebBrowserUrl2 webBrowserUrl, WebBrowserEvent webBrowserEvent)
		{
			//启动游戏
			if (webBrowserUrl.Url.StartsWith(gameDataUrl))
			{
				if (isTapServer)
					return;

				HttpWebRequest newRequest = (HttpWebRequest)WebRequest.Create(webBrowserUrl.Url + "&format=json");

				using (var response = (HttpWebResponse)newRequest.GetResponse())
				{
					var stream = response.GetResponseStream();
					if (stream != null)
					{
						var sr = new StreamReader(stream, Encoding.UTF8);
						string dataStr = sr.ReadToEnd();
						stream.Close();
						// Quotes are removed so GetJsonValue can split the text on ':' and ','.
						dataStr = dataStr.Replace("\"", string.Empty);
						Dictionary<string, string> arguments = new Dictionary<string, string>();

						//uid
						string uid = GetJsonValue(dataStr, "qid");
						// Response keys map to game arguments: qid to uid, server_id to skey,
						// accessToken to exts, isAdult to is_adult; a missing key adds an empty
						// value.
						arguments.Add("uid", uid);
						//sky
						string serverId = GetJsonValue(dataStr, "server_id");
						//serverId
						arguments.Add("skey", serverId);
						//access_token
						string tempArg = GetJsonValue(dataStr, "accessToken");
						arguments.Add("exts", tempArg);
						//成年状态
						tempArg = GetJsonValue(dataStr, "isAdult");
						arguments.Add("is_adult", tempArg);
						//开始启动游戏
						isTapServer = true;
						_gameProcess = StartGame(arguments);
						ClientLogHelper.SendLog(49, 15001, serverId, uid);
						HideTaskBar();
						// Polls for the game's main window in 500 ms steps for up to 30 s (60
						// tries), refreshing the process each time.
						int count = 30000;
						while (_gameProcess.MainWindowHandle == IntPtr.Zero)
						{
							System.Threading.Thread.Sleep(500);
							_gameProcess.Refresh();
							count -= 500;
							if (count <= 0)
								break;
						}
						Win32.ShowWindow(_gameProcess.MainWindowHandle, 3);
						if (_gameProcess.MainWindowHandle == IntPtr.Zero)
						{
							_gameProcess.Refresh();
						}
						Win32.ShowWindow(_gameProcess.MainWindowHandle, 3);
					}
				}
			}
		}


		/// <summary>
		/// Takes the text from the first occurrence of key to the next comma, splits it on ':' and
		/// trims a trailing '}', e.g. "{qid:1,server_id:7}" with "server_id" gives "server_id:7}",
		/// then "7". It returns empty when the key or the ':' is missing.
		/// </summary>
		string GetJsonValue(string json, string key)
		{
			int subStrStart = json.IndexOf(key);
			if (subStrStart < 0)
			{
				return string.Empty;
			}
			int subStrLength = json.Substring(subStrStart).IndexOf(',');
			if (subStrLength < 0)
			{
				subStrLength = json.Length - subStrStart;
			}
			string[] ret = json.Substring(subStrStart, subStrLength).Split(':');
			if (ret.Length <= 1)
			{
				return string.Empty;
			}
			return ret[1].TrimEnd('}');
		}

		private void MainWindowLoaded(object sender, RoutedEventArgs e)
		{
			//控制模块显示或者隐藏的地方
			#region 替换控件
			WBReplace();
			#endregion
			// Both grids stay hidden until InitLogic decides between download and launcher.
			this.DownLoadGrid.Visibility = Visibility.Hidden;
			this.LauncherGrid.Visibility = Visibility.Hidden;
		}

		void OnNewWindowBeforeNewWindow(WebBrowserUrl2 webBrowserUrl, WebBrowserEvent webBrowserEvent)
		{
			// Listed pages open inside the embedded browser; any other URL opens nothing.
			if (builtInWebSiteUrl.Contains(webBrowserUrl.Url))
			{
				//浏览器代替浏览器
				this.webbrowserOnNew.WB.Navigate(new Uri(webBrowserUrl.Url));
			}
			else
			{
				Uri url = new Uri(webBrowserUrl.Url);
			}
		}

		private void OnMinizedWindow(object sender, RoutedEventArgs e)
		{
			HideTaskBar();
		}

		/// <summary>
		/// Hides the window and browser and shows the tray icon; ShowLauncherWindow reverses all
		/// three.
		/// </summary>
		private void HideTaskBar()
		{
			this.notifyIcon.Visible = true;
			webbrowserOnNew.HideWB();
			this.Hide();
		}

		private void OnCloseWindow(object sender, RoutedEventArgs e)
		{
			this.Close();
		}
	}
}
