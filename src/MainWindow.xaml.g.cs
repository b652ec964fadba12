#pragma warning disable 1591

namespace GameLauncher {
    
    
    /// <summary>
    /// MainWindow
    /// </summary>
    public partial class MainWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        
        /// <summary>
        /// ParentGrid Name Field
        /// </summary>
        internal System.Windows.Controls.Grid ParentGrid;
        
        /// <summary>
        /// DownLoadGrid Name Field
        /// </summary>
        internal System.Windows.Controls.Grid DownLoadGrid;
        
        /// <summary>
        /// bar1 Name Field
        /// </summary>
        internal System.Windows.Controls.ProgressBar bar1;
        
        /// <summary>
        /// textBlock Name Field
        /// </summary>
        internal System.Windows.Controls.TextBlock textBlock;
        
        /// <summary>
        /// label Name Field
        /// </summary>
        internal System.Windows.Controls.Label label;
        
        /// <summary>
        /// LauncherGrid Name Field
        /// </summary>
        internal System.Windows.Controls.Grid LauncherGrid;
        
        /// <summary>
        /// button Name Field
        /// </summary>
        internal System.Windows.Controls.Button button;
        
        /// <summary>
        /// button1 Name Field
        /// </summary>
        internal System.Windows.Controls.Button button1;
        
        /// <summary>
        /// IEcontainer Name Field
        /// </summary>
        internal System.Windows.Controls.Grid IEcontainer;
        
        private bool _contentLoaded;
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/王者之师;component/mainwindow.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\MainWindow.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.Closed += new System.EventHandler(this.WindowClosed);
            #line 23 "..\..\MainWindow.xaml"
            this.ContentRendered += new System.EventHandler(this.InitLogic);
            
            #line default
            #line hidden
            
            #line 24 "..\..\MainWindow.xaml"
            this.Loaded += new System.Windows.RoutedEventHandler(this.MainWindowLoaded);
            
            #line default
            #line hidden
            return;
            case 2:
            this.ParentGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 3:
            this.DownLoadGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 4:
            this.bar1 = ((System.Windows.Controls.ProgressBar)(target));
            return;
            case 5:
            this.textBlock = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 6:
            this.label = ((System.Windows.Controls.Label)(target));
            return;
            case 7:
            this.LauncherGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 8:
            this.button = ((System.Windows.Controls.Button)(target));
            
            #line 62 "..\..\MainWindow.xaml"
            this.button.Click += new System.Windows.RoutedEventHandler(this.OnCloseWindow);
            
            #line default
            #line hidden
            return;
            case 9:
            this.button1 = ((System.Windows.Controls.Button)(target));
            
            #line 63 "..\..\MainWindow.xaml"
            this.button1.Click += new System.Windows.RoutedEventHandler(this.OnMinizedWindow);
            
            #line default
            #line hidden
            return;
            case 10:
            this.IEcontainer = ((System.Windows.Controls.Grid)(target));
            return;
            }
            this._contentLoaded = true;
        }
        
        private class StatusChecker {
            
            private int invokeCount;
            
            private int maxCount;
            
            private System.Action<int, int> action;
            
            public StatusChecker(int count, System.Action<int, int> callBack) {
                this.invokeCount = 0;
                this.maxCount = count;
                this.action = callBack;
            }
            
            public void SetMaxCount(int count) {
                this.maxCount = count;
            }
            
            public void SetAction(System.Action<int, int> callBack=null) {
                this.action = callBack;
            }
            
            public void CheckStatus(object stateInfo) {
                System.Threading.AutoResetEvent autoEvent = ((System.Threading.AutoResetEvent)(stateInfo));
                this.invokeCount++;
                if ((this.action != null)) {
                    this.action(this.invokeCount, this.maxCount);
                }
                if ((this.invokeCount == this.maxCount)) {
                    this.invokeCount = 0;
                    autoEvent.Set();
                }
            }
        }
    }
}

#pragma warning restore 1591
