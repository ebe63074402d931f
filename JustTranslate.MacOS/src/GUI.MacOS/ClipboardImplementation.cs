/*
 * Reads and writes plain strings on the macOS general pasteboard.
 */
using AppKit;
using GUI.Services;

namespace GUI.MacOS
{
    /// <summary>The clipboard over the general pasteboard.</summary>
    public class ClipboardImplementation : IClipboard
    {
        public string GetText() => NSPasteboard.GeneralPasteboard.GetStringForType(NSPasteboard.NSPasteboardTypeString);

        public void SetText(string text)
        {
            // AppKit expects the contents to be cleared before new data is written.
            NSPasteboard.GeneralPasteboard.ClearContents();
            NSPasteboard.GeneralPasteboard.SetStringForType(text, NSPasteboard.NSPasteboardTypeString);
        }
    }
}
