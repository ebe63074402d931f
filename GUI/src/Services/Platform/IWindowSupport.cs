namespace GUI.Services.Platform
{
    /// <summary>The window's full-screen mode, registered with DependencyService by the platform.</summary>
    public interface IWindowSupport
    {
        bool IsFullScreen();
        void EnterFullScreen();
        void ExitFullScreen();
    }
}
