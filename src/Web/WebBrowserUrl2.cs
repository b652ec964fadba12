namespace GameLauncher.Web
{
    /// <summary>
    /// The address that a browser event is about.
    /// </summary>
    public class WebBrowserUrl2
    {
        public WebBrowserUrl2(string url)
        {
            Url = url;
        }

        public string Url { get; private set; }
    }
}
