namespace GUI.Enumerations
{
    /// <summary>
    /// What FormsWebView.Source holds: Internet an address, LocalFile a path below the application folder,
    /// the others an HTML document.
    /// </summary>
    public enum WebViewContentType
    {
        Internet,
        StringData,
        LocalFile,
        Html,
        Source,
        EMBEDDED
    }
}
