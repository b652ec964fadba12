using System;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using Grid = System.Windows.Controls.Grid;

namespace GameLauncher.Web
{
    /// <summary>
    /// Hosts the WinForms browser in a WPF grid and receives its events through INewDWWebBrowserEvent.
    /// </summary>
    public class WebbrowserOnNewWindow : INewDWWebBrowserEvent
    {
        private readonly Grid container;
        private WindowsFormsHost host;
        private AxHost.ConnectionPointCookie cookie;

        public WebbrowserOnNewWindow(WebBrowser webBrowser, Grid grid)
        {
            WB = webBrowser;
            container = grid;
        }

        public WebBrowser WB { get; private set; }

        public event Action<WebBrowserUrl2, WebBrowserEvent> NewNavigate;
        public event Action<WebBrowserUrl2, WebBrowserEvent> BeforeNewWindow;

        /// <summary>
        /// Puts the browser into the grid, hidden until ShowWB, and connects this sink to its events.
        /// </summary>
        public void InitialShow()
        {
            host = new WindowsFormsHost { Child = WB, Visibility = Visibility.Hidden };
            container.Children.Add(host);
            WB.CreateControl();
            cookie = new AxHost.ConnectionPointCookie(WB.ActiveXInstance, this, typeof(INewDWWebBrowserEvent));
        }

        public void ShowWB()
        {
            host.Visibility = Visibility.Visible;
        }

        public void HideWB()
        {
            host.Visibility = Visibility.Hidden;
        }

        public void BeforeNavigate2(object pDisp, ref object urlObject, ref object flags, ref object targetFrameName, ref object postData, ref object headers, ref bool cancel)
        {
            NewNavigate?.Invoke(new WebBrowserUrl2(urlObject as string), WebBrowserEvent.BeforeNavigate2);
        }

        public void NewWindow2(ref object ppDisp, ref bool cancel)
        {
        }

        public void NewWindow3(object pDisp, ref bool cancel, ref object flags, ref object URLContext, ref object URL)
        {
            // The browser opens no window of its own: MainWindow decides where the page goes.
            cancel = true;
            BeforeNewWindow?.Invoke(new WebBrowserUrl2(URL as string), WebBrowserEvent.NewWindow3);
        }
    }
}
