namespace GUI.Services.AppInfo
{
    /// <summary>Application facts from the platform, registered with DependencyService.</summary>
    public interface IAppInfoService
    {
        string GetPackageName();
        string GetProductName();
        string GetVersionString();
        string GetBuildVersion();
        void PlatformOpenSettings();
    }
}
