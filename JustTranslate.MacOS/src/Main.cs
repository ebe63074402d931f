/*
 * Starts AppKit, sets AppDelegate as the application's delegate, then enters the event loop.
 */
using AppKit;

namespace JustTranslate.MacOS
{
    static class MainClass
    {
        static void Main(string[] args)
        {
            NSApplication.Init();
            NSApplication.SharedApplication.Delegate = new AppDelegate();
            NSApplication.Main(args);
        }
    }
}
