/*
 * Checks for a running game client and refuses to start a second copy of the launcher. Before the
 * window opens, it looks through processes named GameClient. If one runs from a path containing
 * the client folder name, it sets VersionManager.SkipVersion so the main window skips the version
 * check. It then loads version info, logs startup and shuts down if another instance of this
 * launcher is already running.
 */
using System;
using System.IO;
using System.Windows;
using GameLauncher.SdkLog;
using GameLauncher.Version;
using System.Windows.Threading;
using static GameLauncher.Utility.Utils;
using GameLauncher.File;
using System.Diagnostics;
using Microsoft.Win32;
using GameLauncher.Web;
using Window = System.Windows.Window;
using Application = System.Windows.Application;

namespace GameLauncher
{
	public partial class App : Application
	{
		protected override void OnStartup(StartupEventArgs e)
		{
			Process[] gameProcesses = Process.GetProcessesByName("GameClient");
			string productNameWithoutVersion = "CF8FenvitorGameClient";
			foreach (Process p in gameProcesses)
			{
				try
				{
					FileVersionInfo currentFileVersion = p.MainModule.FileVersionInfo;
					if (currentFileVersion != null && currentFileVersion.FileName.Contains(productNameWithoutVersion))
					{
						// MainWindow.InitLogic reads this flag and goes straight to the launcher
						// page instead of calling CheckVersion.
						VersionManager.Instance.SkipVersion = true;
						break;
					}
				}
				// 无权读取（提权运行、位数不同）或枚举时已退出的进程跳过
				catch (System.ComponentModel.Win32Exception)
				{
				}
				catch (InvalidOperationException)
				{
				}
			}

			// This runs before the main window is shown; InitLogic later reads the download URL,
			// zip size and hash from VersionManager.
			VersionManager.Instance.GetVersionInfo();
			base.OnStartup(e);
			ClientLogHelper.SendLog(10, 15001, "0", "0");
			string programName = Process.GetCurrentProcess().MainModule.ModuleName;
			programName = Path.GetFileNameWithoutExtension(programName);
			// The count includes this process, so anything above one means another copy of the
			// launcher is already running.
			if (Process.GetProcessesByName(programName).Length > 1)
			{
				MessageBox.Show("程序运行中...", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				Application.Current.Shutdown();
			}
		}
	}
}
