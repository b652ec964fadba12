/*
 * Groups static Windows helpers. Disk picks a fixed drive with at least 1 GiB free. DpiArea reads
 * screen size, DPI and scaling from the screen device context, which it gets and releases on every
 * property read. It also reads the taskbar window's height. Win32 exposes ShowWindow.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;

namespace GameLauncher.Utility
{
    public static class Utils
    {
        public static class Disk
        {
            /// <summary>
            /// 1 GiB in bytes, the minimum free space a drive must have to be chosen.
            /// </summary>
            private static readonly long LOW_SPACE = 1073741824;
            /// <summary>
            /// Search order for QueryUsableDisk, so D is preferred over C.
            /// </summary>
            private static readonly List<string> _driveLetter = new List<string> { "D", "C", "E", "F", "G" };

            /// <summary>
            /// Returns a root name such as "D:\" for the first letter in the list that matches a
            /// fixed drive with enough space, or null. The match uses Contains on the drive name.
            /// </summary>
            public static string QueryUsableDisk()
            {
                List<DriveInfo> drivesList = DriveInfo.GetDrives().ToList();
                drivesList = drivesList.FindAll(item => item.DriveType == DriveType.Fixed);
                foreach (string drive in _driveLetter)
                {
                    foreach (DriveInfo item in drivesList)
                    {
                        if (item.Name.Contains(drive))
                        {
                            if (item.AvailableFreeSpace >= LOW_SPACE)
                            {
                                return item.Name;
                            }
                        }
                    }
                }
                return null;
            }

            /// <summary>
            /// Unlike QueryUsableDisk, this uses the order in which drives are enumerated; drive is
            /// left null when no fixed drive passes.
            /// </summary>
            public static void CheckDisk(out DriveInfo drive)
            {
                List<DriveInfo> list = DriveInfo.GetDrives().ToList();
                list = list.FindAll(item => item.DriveType == DriveType.Fixed);
                drive = null;
                foreach (DriveInfo item in list)
                {
                    if (PathCanAccess(item.Name))
                    {
                        if (item.AvailableFreeSpace >= LOW_SPACE)
                        {
                            drive = item;
                            return;
                        }
                    }
                }
            }

            private static bool PathCanAccess(string path)
            {
                return true;
            }
        }

        public static class DpiArea
        {
            [StructLayout(LayoutKind.Sequential)]
            public struct RECT
            {
                public int Left;
                public int Top;
                public int Right;
                public int Bottom;
            }

            [DllImport("user32.dll")]
            internal static extern IntPtr FindWindow(String strClassName, String windowName);

            [DllImport("user32.dll", EntryPoint = "GetDC")]
            static extern IntPtr GetDC(IntPtr ptr);

            [DllImport("user32.dll", EntryPoint = "GetWindowRect")]
            static extern int GetWindowRect(IntPtr hWnd, ref RECT lpRect);

            [DllImport("gdi32.dll", EntryPoint = "GetDeviceCaps")]
            static extern int GetDeviceCaps(
                IntPtr hdc, // handle to DC
                int nIndex // index of capability
                );

            [DllImport("user32.dll", EntryPoint = "ReleaseDC")]
            static extern IntPtr ReleaseDC(
                IntPtr hwnd, //handle to window
                IntPtr hDc // handle to device context
                );

            /// <summary>
            /// Index values passed to GetDeviceCaps to pick which screen metric it returns.
            /// </summary>
            const int HORZRES = 8;
            const int VERTRES = 10;
            const int LOGPIXELSX = 88;
            const int LOGPIXELSY = 90;
            const int DESKTOPVERTRES = 117;
            const int DESKTOPHORZRES = 118;

            /// <summary>
            /// 工作区大小
            /// </summary>
            public static Size WorkingArea
            {
                get
                {
                    // A zero window handle gives the device context of the whole screen; it is
                    // released before returning.
                    IntPtr hdc = GetDC(IntPtr.Zero);
                    Size size = new Size();
                    size.Width = GetDeviceCaps(hdc, HORZRES);
                    size.Height = GetDeviceCaps(hdc, VERTRES);
                    ReleaseDC(IntPtr.Zero, hdc);
                    return size;
                }
            }

            /// <summary>
            /// x轴 每英寸的像素
            /// </summary>
            public static int DpiX
            {
                get
                {
                    IntPtr di = GetDC(IntPtr.Zero);
                    int dpix = GetDeviceCaps(di, LOGPIXELSX);
                    ReleaseDC(IntPtr.Zero, di);
                    return dpix;
                }
            }

            /// <summary>
            /// y轴 每英寸的像素
            /// </summary>
            public static int DpiY
            {
                get
                {
                    IntPtr di = GetDC(IntPtr.Zero);
                    int dpiy = GetDeviceCaps(di, LOGPIXELSY);
                    ReleaseDC(IntPtr.Zero, di);
                    return dpiy;
                }
            }

            /// <summary>
            /// 桌面大小
            /// </summary>
            public static Size Desktop
            {
                get
                {
                    IntPtr di = GetDC(IntPtr.Zero);
                    Size size = new Size();
                    size.Width = GetDeviceCaps(di, DESKTOPHORZRES);
                    size.Height = GetDeviceCaps(di, DESKTOPVERTRES);
                    ReleaseDC(IntPtr.Zero, di);
                    return size;
                }
            }

            /// <summary>
            /// 横向像素比
            /// </summary>
            public static float ScaleX
            {
                // Physical desktop width divided by logical width; for example 1920 / 1536 = 1.25
                // at 125% scaling.
                get
                {
                    IntPtr di = GetDC(IntPtr.Zero);
                    int actual = GetDeviceCaps(di, DESKTOPHORZRES);//实际大小
                    int logic = GetDeviceCaps(di, HORZRES);//逻辑大小
                    ReleaseDC(IntPtr.Zero, di);
                    return (float)actual / logic;
                }
            }

            /// <summary>
            /// 纵向像素比
            /// </summary>
            public static float ScaleY
            {
                get
                {
                    IntPtr di = GetDC(IntPtr.Zero);
                    int actual = GetDeviceCaps(di, DESKTOPVERTRES);    //实际大小
                    int logic = GetDeviceCaps(di, VERTRES);            //逻辑大小
                    ReleaseDC(IntPtr.Zero, di);
                    return (float)actual / logic;
                }
            }

            /// <summary>
            /// 任务栏的大小
            /// </summary>
            public static int TaskBarHeight
            {
                get
                {
                    // Height of the Shell_TrayWnd window rectangle in pixels, found by class name.
                    IntPtr taskBar = DpiArea.FindWindow("Shell_TrayWnd", null);
                    RECT r = new RECT();
                    GetWindowRect(taskBar, ref r);
                    return r.Bottom - r.Top;
                }
            }
        }

        public static class Win32
        {
            [DllImport("user32.dll", EntryPoint = "ShowWindow")]
            public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
        }
    }
}
