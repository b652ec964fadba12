namespace GameLauncher.Web
{
    /// <summary>
    /// Which INewDWWebBrowserEvent event raised a WebbrowserOnNewWindow event.
    /// </summary>
    public enum WebBrowserEvent
    {
        BeforeNavigate2,
        NewWindow3
    }
}
