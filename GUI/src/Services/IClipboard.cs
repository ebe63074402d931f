namespace GUI.Services
{
    /// <summary>The desktop's clipboard, registered with DependencyService by the platform.</summary>
    public interface IClipboard
    {
        string GetText();
        void SetText(string text);
    }
}
