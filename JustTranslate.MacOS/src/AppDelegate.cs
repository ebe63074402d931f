/*
 * Hosts the Xamarin.Forms application in a single Cocoa window and connects the native macOS menu
 * bar, Services requests, file-open requests and the system theme to it. At launch it registers
 * platform services and icon modules, initializes Forms, loads the App, localizes the main menu,
 * and starts listening for theme changes and for changes to the shell's IsEnabled property. Most
 * menu actions follow one pattern. They find the Forms VisualElement behind the key window's first
 * responder, ask it for a controller of the matching kind, and call that controller's delegate
 * only when one is returned, so an action does nothing where the focused page offers no
 * controller. The Create*Menu builders assemble menus in code, using selectors that the
 * Action-attributed methods below answer. EnableMainMenu disables the menu bar while keeping the
 * Edit menu's clipboard commands usable.
 */
using System;
using AppKit;
using Foundation;
using Smart.ViaVoice;
using Rg.Plugins.Popup;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;
using JustTranslate.Views;
using GUI.Extensions;
using GUI.Interfaces;
using GUI.Services.I18n;
using GUI.Icons.Module;
using System.Collections.Generic;
using ObjCRuntime;
using System.ComponentModel;
using PCLExt.FileStorage.MacOS;
using GUI.MacOS;
using CoreGraphics;

namespace JustTranslate.MacOS
{
    /// <summary>
    /// Register exposes the class to the Objective-C runtime under the name AppDelegate. The Export
    /// and Action attributes on its methods publish the selectors that menus, Services and the
    /// notification center call.
    /// </summary>
    [Register("AppDelegate")]
    public class AppDelegate : FormsApplicationDelegate
    {
        #region Fields/Attributes

        /// <summary>
        /// The one window of the app. It is created in the constructor and returned by MainWindow,
        /// so the Forms host, the theme handler and the full-screen toggle all act on this same
        /// instance.
        /// </summary>
        private NSWindow           window;
        /// <summary>
        /// The Open Recent item that FindRecentFileMenu detaches from the loaded menu and
        /// CreateFileMenu adds back. It stays null until FindRecentFileMenu finds a candidate.
        /// </summary>
        private NSMenuItem         _recentFileMenuItem;               
        /// <summary>
        /// Holds the enabled flags of Edit-submenu items, captured when the menu bar is disabled
        /// and read back when it is enabled again. It is null whenever the menu bar is enabled.
        /// </summary>
        private Dictionary<object, bool> _savedEnabledStates;
        /// <summary>
        /// Set by CreateViewMenu to the full-screen item it builds. FullScreenActionCalled looks up
        /// its item by identifier rather than through this field.
        /// </summary>
        private NSMenuItem         _fullScreenItem;
        /// <summary>
        /// Name of the distributed notification observed in DidFinishLaunching. Together with
        /// modeSelector it routes theme switches to ThemeChanged.
        /// </summary>
        private readonly NSString  themeKeyString = new NSString ("AppleInterfaceThemeChangedNotification");
        private readonly NSString  dark           = new NSString ("Dark");
        /// <summary>
        /// Must match the Export on ThemeChanged, because the notification center calls the
        /// observer through this selector.
        /// </summary>
        private readonly Selector  modeSelector   = new Selector ("themeChanged:");
        #endregion

        #region Constructors

        public AppDelegate()
        {
            // Gives a closable, resizable, miniaturizable window with a title bar. The title text
            // itself is hidden below.
            NSWindowStyle style = NSWindowStyle.Closable | NSWindowStyle.Resizable | NSWindowStyle.Miniaturizable | NSWindowStyle.Titled;
            // Origin (200, 1000) in AppKit screen coordinates, which count y upward from the
            // bottom of the screen, with a 1024 x 768 content size.
            CGRect        rect  = new CGRect(200, 1000, 1024, 768);

            // Uses buffered backing. Passing false for defer creates the window device immediately
            // instead of waiting until the window is shown.
            window = new NSWindow(rect, style, NSBackingStore.Buffered, false);
            window.Title           = "Just Translate 2019";
            window.TitleVisibility = NSWindowTitleVisibility.Hidden;

            // Makes this object the provider for the Services menu, so service requests arrive at
            // HandlePlainTextServiceRequest through its exported selector.
            NSApplication.SharedApplication.ServicesProvider = this;
        }
        #endregion

        #region Override Methods

        /// <summary>
        /// The Forms base class displays the loaded application in the window returned here, so
        /// this has to be the window built in the constructor.
        /// </summary>
        public override NSWindow MainWindow
        {
            get { return window; }
        }

        public override  void DidFinishLaunching (NSNotification notification)
        {
            // Popup support, platform services, the web view renderer and icon modules are set up
            // before Forms.Init and LoadApplication, so they already exist when the App and its
            // pages are built.
            Popup.Init();
            // These registrations let shared code obtain the macOS clipboard and the folder,
            // library and file factories through DependencyService.
            DependencyService.Register<ClipboardImplementation>();
            DependencyService.Register<FolderFactory>();
            DependencyService.Register<LibraryFactory>();
            DependencyService.Register<FileFactory>();

            FormsWebViewRenderer.Initialize();

            // Chains eight icon font modules into one Iconize registration before any page is
            // created.
            Iconize.With(new EntypoPlusModule ())
                   .With(new FontAwesomeModule())
                   .With(new IoniconsModule   ())
                   .With(new MaterialModule   ())
                   .With(new MeteoconsModule  ())
                   .With(new SimpleLineIconsModule ())
                   .With(new TypiconsModule   ())
                   .With(new WeatherIconsModule());

            // Forms.Init runs before LoadApplication, which constructs the App and its pages.
            Forms.Init ();

            SpeechRecognizerImpl.Init ();

            LoadApplication(new App ());

            // The base launch handler runs once the App is loaded, and the menu is localized only
            // after that.
            base.DidFinishLaunching(notification);

            InitMainMenu ();

            // Keeps the menu bar's enabled state in step with AppShell.IsEnabled; see
            // OnAppShellPropertyChanged.
            AppShell.Current.PropertyChanged += OnAppShellPropertyChanged;

            // Raises Appearing on the main page explicitly once the application is loaded.
            Application.Current.MainPage.SendAppearing();

            // Registers for the system theme notification. The null object argument accepts the
            // notification from any sender.
            NSDistributedNotificationCenter.GetDefaultCenter().AddObserver (this, modeSelector, themeKeyString, null);
            // The notification fires only on a change, so the current theme is applied once here
            // at launch.
            ThemeChanged (null);
        }

        /// <summary>
        /// The override has an empty body, so becoming active triggers no work and the base class
        /// handler does not run.
        /// </summary>
        [ Export("applicationDidBecomeActive:") ]
        public override void DidBecomeActive(NSNotification notification)
        {
        }
        #endregion

        #region Events Methods

        /// <summary>
        /// Called at launch and on each theme notification; the argument is not read. The method
        /// treats the AppleInterfaceStyle default as dark mode when it equals "Dark". It then sets
        /// the window appearance and mirrors the result into AppShell.IsLightMode.
        /// </summary>
        [Export("themeChanged:")]
        public void ThemeChanged (NSObject change)
        {
            // The major version number decides which of two appearance families is used in both
            // branches below.
            OperatingSystem osVersion = Environment.OSVersion;

            if (NSUserDefaults.StandardUserDefaults.StringForKey ("AppleInterfaceStyle") == "Dark")
            {
                // Major versions below 18 get VibrantDark and 18 or above get DarkAqua. For
                // example, 17 gives VibrantDark and 18 gives DarkAqua.
                if (osVersion.Version.Major < 18)
                {
                    window.Appearance = NSAppearance.GetAppearance (NSAppearance.NameVibrantDark);
                }
                else
                {
                    window.Appearance = NSAppearance.GetAppearance (NSAppearance.NameDarkAqua);
                }
                AppShell.Current.IsLightMode = false;
                // The early return means the light branch runs for any other value, including when
                // the key is absent and the lookup yields null.
                return;
            }

            // Applies the same version split as the dark branch, choosing VibrantLight below 18
            // and Aqua otherwise.
            if (osVersion.Version.Major < 18)
            {
                window.Appearance = NSAppearance.GetAppearance (NSAppearance.NameVibrantLight);
            }
            else
            {
                window.Appearance = NSAppearance.GetAppearance (NSAppearance.NameAqua);
            }
            AppShell.Current.IsLightMode = true;
        }

        /// <summary>
        /// Only IsEnabled changes reach the menu; the handler ignores every other shell property.
        /// </summary>
        private void OnAppShellPropertyChanged (object sender,PropertyChangedEventArgs e)
        {
            if (e.PropertyName == AppShell.IsEnabledProperty.PropertyName)
            {
                EnableMainMenu (AppShell.Current.IsEnabled);
            }
        }
        #endregion

        #region Private/Protected/Internal Methods

        /// <summary>
        /// Scans the submenu of the second top-level item (index 1) and detaches the first entry
        /// that has its own submenu. That entry is kept in _recentFileMenuItem for CreateFileMenu,
        /// so this method has to run first. If no entry has a submenu, the field keeps its previous
        /// value. ItemAt(1) needs the main menu to hold at least two items.
        /// </summary>
        private void FindRecentFileMenu (NSMenu mainMenu)
        {
            NSMenu subMenu  = mainMenu.ItemAt (1).Submenu;
            nint   count    = subMenu.Count;
           
            for (nint i = 0; i < count; ++i)
            {
                NSMenuItem curMenu = subMenu.ItemAt (i);

                if (curMenu.HasSubmenu == true)
                {
                    _recentFileMenuItem     = curMenu;
                    // The method returns right after removing the item, so the loop never
                    // continues with a shortened menu and a stale count.
                    subMenu.RemoveItem      (curMenu);
                    return;
                }
            }
        }

        /// <summary>
        /// On disable, the method creates a fresh state map and records the current flag of each
        /// affected Edit-submenu item. On enable, it restores those flags and then drops the map.
        /// Top-level items are set straight to the new value with nothing saved, so enabling turns
        /// all of them on. For example, if Find is already disabled when the shell disables the
        /// menu, it is saved as false, and on enable it returns to false, not true.
        /// </summary>
        private void EnableMainMenu (bool isEnabled)
        {
            if (isEnabled == false)
            {
                _savedEnabledStates = new Dictionary<object, bool> ();
            }

            NSMenu mainMenu                                     = NSApplication.SharedApplication.MainMenu;
            nint   count                                        = mainMenu.Count;

            for (nint i = 0; i < count; ++i)
            {
                NSMenuItem curMenu = mainMenu.ItemAt (i);

                // Don't Disable the "Edit Menu"
                if (curMenu.Identifier != "menu_edit")
                {
                    // Every top-level item except the Edit menu follows isEnabled. The Edit menu
                    // entry itself is not switched, so its clipboard commands stay reachable.
                    curMenu.Enabled                                 = isEnabled;
                }
                else if (curMenu.HasSubmenu == true)
                {
                    NSMenu subMenu                                  = curMenu.Submenu;
                    nint   subCount                                 = subMenu.Count;

                    for (nint h = 0; h < subCount; ++h)
                    {
                        NSMenuItem curSubMenu                       = subMenu.ItemAt (h);
                        // In the "Edit Menu" the "Cut", "Copy", "Paste", "Delete" and "Select All" functions are left as they are
                        if (curSubMenu.Identifier                  != "menu_edit_cut"
                            && curSubMenu.Identifier               != "menu_edit_copy"
                            && curSubMenu.Identifier               != "menu_edit_paste"
                            && curSubMenu.Identifier               != "menu_edit_delete"
                            && curSubMenu.Identifier               != "menu_edit_select_all")
                        {
                            // The flag is saved before it is changed, so the restore path can
                            // bring back the item's own earlier state.
                            if (isEnabled == false)
                            {
                                _savedEnabledStates.Add (curSubMenu, curSubMenu.Enabled);
                                curSubMenu.Enabled                 = isEnabled;
                            }
                            else if (_savedEnabledStates != null)
                            {
                                // If enabling happens without a prior disable, the map is null and
                                // these items are left untouched.
                                curSubMenu.Enabled                 = _savedEnabledStates [curSubMenu];
                            }
                        }
                    }
                }
            }

            if (isEnabled == true)
            {
                // A null map marks the enabled state, and the next disable starts a new one.
                _savedEnabledStates                                 = null;
            }
        }

        /// <summary>
        /// Localizes the menu bar two levels deep: each top-level item, the title of its submenu,
        /// and each direct submenu item. The item's Identifier is the lookup key and its current
        /// title is passed as the second argument. Items without an Identifier keep their title,
        /// and items nested deeper than one submenu are never visited.
        /// </summary>
        private void InitMainMenu ()
        {
            NSMenu mainMenu                                         = NSApplication.SharedApplication.MainMenu;
            nint   count                                            = mainMenu.Count;

            for (nint i = 0; i < count; ++i)
            {
                NSMenuItem curMenu                                  = mainMenu.ItemAt (i);
                if (curMenu.Identifier != null)
                {
                    curMenu.Title                                   = I18nManager.Current.GetLocalizeAppString (curMenu.Identifier,curMenu.Title);
                }

                if (curMenu.HasSubmenu == true)
                {
                    NSMenu subMenu                                  = curMenu.Submenu;
                    if (curMenu.Identifier != null)
                    {
                        // The submenu gets the same localized string as the item that opens it.
                        subMenu.Title                               = I18nManager.Current.GetLocalizeAppString (curMenu.Identifier,curMenu.Title);
                    }
                    nint   subCount                                 = subMenu.Count;

                    for (nint h = 0; h < subCount; ++h)
                    {
                        NSMenuItem curSubMenu                       = subMenu.ItemAt (h);
                        if (curSubMenu.Identifier != null)
                        {
                            curSubMenu.Title                        = I18nManager.Current.GetLocalizeAppString (curSubMenu.Identifier,curSubMenu.Title);
                        }
                    }
                }
            }
            
            // Assigns the edited menu back as the application's main menu once all titles are set.
            NSApplication.SharedApplication.MainMenu                = mainMenu;
        }
        #endregion

        #region Application Menu

        /// <summary>
        /// Returning true makes the application quit when its last window closes. With a single
        /// window, closing it ends the app.
        /// </summary>
        [Export("applicationShouldTerminateAfterLastWindowClosed:")]
        public bool ApplicationShouldTerminateAfterLastWindowClosed(NSApplication sender)
        {
            return true;
        }

        /// <summary>
        /// Services entry point. It reads the plain string from the pasteboard under the
        /// NSStringPboardType name and sends it to the shell as a PasteSourceText request, with the
        /// text under the SourceText key. error is always set to null, so no failure is reported
        /// back to the caller.
        /// </summary>
        [Export("HandlePlainTextServiceRequest:userData:error:")]
        public void HandlePlainTextServiceRequest (NSPasteboard pboard, String userData, out String error)
        {
            AppShell              shell              = AppShell.Current;
            Dictionary<string,string> parameters     = new Dictionary<string, string>();

            parameters.Add ("SourceText",pboard.GetStringForType ("NSStringPboardType"));
            shell.SendServiceRequest ("PasteSourceText",parameters);
            error = null;
        }

        [Action("aboutAction:")]
        public void AboutActionCalled (NSObject sender)
        {
            // Finds the Forms element behind the key window's first responder and asks it for an
            // app menu controller; nothing happens when none is returned.
            VisualElement      destVisualElement  = NSViewExtensions.FindVisualElement (NSApplication.SharedApplication.KeyWindow.FirstResponder);
            IAppMenuController appController      = destVisualElement.GetAppMenuController();

            if(appController != null)
            {
                // The returned value is discarded, so the action returns without waiting for the
                // dialog.
                appController.GetAppMenuDelegate().ShowAboutDialogAsync();
            }
        }

        [Action("preferencesAction:")]
        public void PreferencesActionCalled (NSObject sender)
        {
            // Uses the same lookup as the About action and routes to the preferences screen.
            VisualElement      destVisualElement  = NSViewExtensions.FindVisualElement(NSApplication.SharedApplication.KeyWindow.FirstResponder);
            IAppMenuController appController      = destVisualElement.GetAppMenuController();

            if(appController != null)
            {
                appController.GetAppMenuDelegate().ShowPreferencesAsync();
            }
        }
        #endregion

        #region Edit Menu

        /// <summary>
        /// Builds an Edit menu in code and appends it to mainMenu. SetSubmenu attaches the new
        /// NSMenu to the empty item just added, which gives the menu bar its entry. Each item's
        /// selector must match one of the Action attributes below, or the item has no method to
        /// call.
        /// </summary>
        private void CreateEditMenu (NSMenu mainMenu)
        {
            var mainModelEditMenuItem               = new NSMenuItem();
            mainMenu.AddItem (mainModelEditMenuItem);

            var mainModelEditMenu                   = new NSMenu ("Edit");
            mainModelEditMenu.SetSubmenu            (mainModelEditMenu,mainModelEditMenuItem);

            // AppKit combines the key equivalent with Command, so this item is Cmd+Z.
            var undoEditMenuItem                    = new NSMenuItem ("Undo",new Selector("undoAction:"),"z");
            mainModelEditMenu.AddItem               (undoEditMenuItem);

            var redoEditMenuItem                    = new NSMenuItem ("Redo",new Selector("redoAction:"),"y");
            mainModelEditMenu.AddItem               (redoEditMenuItem);

            mainModelEditMenu.AddItem               (NSMenuItem.SeparatorItem);
            var cutEditMenuItem                     = new NSMenuItem ("Cut",new Selector("cutAction:"),"x");
            mainModelEditMenu.AddItem               (cutEditMenuItem);

            var copyEditMenuItem                    = new NSMenuItem ("Copy",new Selector("copyAction:"),"c");
            mainModelEditMenu.AddItem               (copyEditMenuItem); 

            var pasteEditMenuItem                   = new NSMenuItem ("Paste",new Selector("pasteAction:"),"v");
            mainModelEditMenu.AddItem               (pasteEditMenuItem);

            // An empty key equivalent gives Delete no shortcut.
            var deleteEditMenuItem                  = new NSMenuItem ("Delete",new Selector("deleteAction:"),"");
            mainModelEditMenu.AddItem               (deleteEditMenuItem);

            var selectAllEditMenuItem               = new NSMenuItem ("Select All",new Selector("selectAllAction:"),"a");
            mainModelEditMenu.AddItem               (selectAllEditMenuItem);
            mainModelEditMenu.AddItem               (NSMenuItem.SeparatorItem);

            var findMenuItem                        = new NSMenuItem ("Find...",new Selector("findAction:"),"f");
            mainModelEditMenu.AddItem               (findMenuItem);

            var replaceMenuItem                     = new NSMenuItem ("Replace...",new Selector("replaceAction:"),"r");
            mainModelEditMenu.AddItem               (replaceMenuItem);
        }

        [Action("undoAction:")]
        public void UndoActionCalled (NSObject sender)
        {
            // All edit actions share this shape and differ only in the delegate method they call.
            VisualElement      destVisualElement  = NSViewExtensions.FindVisualElement (NSApplication.SharedApplication.KeyWindow.FirstResponder);
            IEditMenuController  editController   = destVisualElement.GetEditController();

            if(editController != null)
            {
                editController.GetEditDelegate().Undo();
            }
        }

        [Action("redoAction:")]
        public void RedoActionCalled (NSObject sender)
        {
            VisualElement      destVisualElement  = NSViewExtensions.FindVisualElement (NSApplication.SharedApplication.KeyWindow.FirstResponder);
            IEditMenuController  editController   = destVisualElement.GetEditController();

            if(editController != null)
            {
                editController.GetEditDelegate().Redo();
            }
        }

        [Action("cutAction:")]
        public void CutActionCalled (NSObject sender)
        {
            VisualElement      destVisualElement  = NSViewExtensions.FindVisualElement (NSApplication.SharedApplication.KeyWindow.FirstResponder);
            IEditMenuController  editController   = destVisualElement.GetEditController();

            if(editController != null)
            {
                editController.GetEditDelegate().Cut();
            }
        }
 
        [Action("copyAction:")]
        public void CopyActionCalled (NSObject sender)
        {
            VisualElement      destVisualElement  = NSViewExtensions.FindVisualElement (NSApplication.SharedApplication.KeyWindow.FirstResponder);
            IEditMenuController  editController   = destVisualElement.GetEditController();

            if(editController != null)
            {
                editController.GetEditDelegate().Copy();
            }
        }

        [Action("pasteAction:")]
        public void pasteActionCalled (NSObject sender)
        {
            // The method name is in lower camel case, unlike its siblings. Cocoa reaches it
            // through the Action selector, not through this name.
            VisualElement      destVisualElement  = NSViewExtensions.FindVisualElement (NSApplication.SharedApplication.KeyWindow.FirstResponder);
            IEditMenuController  editController   = destVisualElement.GetEditController();

            if(editController != null)
            {
                editController.GetEditDelegate().Paste();
            }
        }

        [Action("deleteAction:")]
        public void DeleteActionCalled (NSObject sender)
        {
            VisualElement       destVisualElement = NSViewExtensions.FindVisualElement (NSApplication.SharedApplication.KeyWindow.FirstResponder);
            IEditMenuController editController    = destVisualElement.GetEditController();

            if (editController != null)
            {
                editController.GetEditDelegate().Delete();
            }
        }

        [Action("selectAllAction:")]
        public void SelectAllActionCalled (NSObject sender)
        {
            VisualElement       destVisualElement = NSViewExtensions.FindVisualElement (NSApplication.SharedApplication.KeyWindow.FirstResponder);
            IEditMenuController editController    = destVisualElement.GetEditController();

            if (editController != null)
            {
                editController.GetEditDelegate().SelectAll();
            }
        }

        [Action("findAction:")]
        public void FindActionCalled (NSObject sender)
        {
            VisualElement      destVisualElement  = NSViewExtensions.FindVisualElement (NSApplication.SharedApplication.KeyWindow.FirstResponder);
            IEditMenuController  editController   = destVisualElement.GetEditController();

            if(editController != null)
            {
                editController.GetEditDelegate().Find();
            }
        }

        [Action("replaceAction:")]
        public void ReplaceActionCalled (NSObject sender)
        {
            VisualElement      destVisualElement  = NSViewExtensions.FindVisualElement (NSApplication.SharedApplication.KeyWindow.FirstResponder);
            IEditMenuController  editController   = destVisualElement.GetEditController();

            if(editController != null)
            {
                editController.GetEditDelegate().Replace();
            }
        }
        #endregion

        #region File Menu
        /// <summary>
        /// Builds the File menu around _recentFileMenuItem, which FindRecentFileMenu must already
        /// have set, since it is added as is between two separators. Uppercase key equivalents
        /// imply Shift in AppKit, so Save As is Cmd+Shift+S and Page Setup is Cmd+Shift+P.
        /// </summary>
        private void CreateFileMenu (NSMenu mainMenu)
        {
            var mainModelFileMenuItem      = new NSMenuItem();
            mainMenu.AddItem (mainModelFileMenuItem);

            var mainModelFileMenu          = new NSMenu("File");
            mainModelFileMenu.SetSubmenu   (mainModelFileMenu,mainModelFileMenuItem);

            var newMenuItem                = new NSMenuItem ("New",new Selector("newAction:"),"z");
            mainModelFileMenu.AddItem      (newMenuItem);

            var openMenuItem               = new NSMenuItem ("Open...",new Selector("openAction:"),"y");
            mainModelFileMenu.AddItem      (openMenuItem);

            mainModelFileMenu.AddItem      (NSMenuItem.SeparatorItem);

            mainModelFileMenu.AddItem      (_recentFileMenuItem);

            mainModelFileMenu.AddItem      (NSMenuItem.SeparatorItem);

            var closeMenuItem               = new NSMenuItem ("Close",new Selector("closeAction:"),"w");
            mainModelFileMenu.AddItem      (closeMenuItem);

            var saveMenuItem               = new NSMenuItem ("Save",new Selector("saveAction:"),"s");
            mainModelFileMenu.AddItem      (saveMenuItem);

            var saveAsMenuItem             = new NSMenuItem ("Save As...",new Selector("saveAsAction:"),"S");
            mainModelFileMenu.AddItem      (saveAsMenuItem);

            mainModelFileMenu.AddItem      (NSMenuItem.SeparatorItem);

            var pageSetupMenuItem          = new NSMenuItem ("Page Setup...",new Selector("pageSetupAction:"),"P");
            mainModelFileMenu.AddItem      (pageSetupMenuItem);

            var printMenuItem              = new NSMenuItem ("Print...",new Selector("printAction:"),"p");
            mainModelFileMenu.AddItem      (printMenuItem);
        }

        /// <summary>
        /// Handles a file-open request from the system. It opens only files that appear in the
        /// shared document controller's recent list, and it wraps the matching recent URL for
        /// ReadFile rather than the raw filename. For example, opening a.txt when a recent URL has
        /// that exact Path reads it and returns true. A file missing from the recent list returns
        /// false even if it exists.
        /// </summary>
        [Export("application:openFile:")]
        public override bool OpenFile (NSApplication sender, string filename)
        {
            // Before any window is key, the application's page takes the request.
            VisualElement      destVisualElement = NSViewExtensions.FindVisualElement (NSApplication.SharedApplication.KeyWindow?.FirstResponder);
            IFileMenuController   fileController   = destVisualElement.GetFileController();

            if (fileController != null)
            {
                IFileMenuDelegate fileDelegate = fileController.GetFileDelegate();
                NSUrl[]          recentUrls    = NSDocumentController.SharedDocumentController.RecentDocumentUrls;
                NSUrl            checkUrl      = null;

                // Scans linearly and stops at the first recent URL that matches.
                foreach (var curUrl in recentUrls)
                {
                    // Compares the path as a plain string, so a differently spelled path to the
                    // same file does not match.
                    if (curUrl.Path == filename)
                    {
                        checkUrl = curUrl;
                        break;
                    }
                }
                if (checkUrl != null)
                {
                    MacFileImplementation physicalFile  = new MacFileImplementation(checkUrl);

                    fileDelegate.ReadFile (physicalFile);
                    // True tells AppKit the file was opened. Both other outcomes, no controller or
                    // no match, fall through to false.
                    return true;
                }
            }
            return false;
        }

        [Action("newAction:")]
        public void NewActionCalled (NSObject sender)
        {
            // File actions forward to the file delegate of whatever element has focus.
            VisualElement      destVisualElement  = NSViewExtensions.FindVisualElement (NSApplication.SharedApplication.KeyWindow.FirstResponder);
            IFileMenuController   fileController  = destVisualElement.GetFileController();

            if(fileController != null)
            {
                fileController.GetFileDelegate().New();
            }
        }

        [Action("openAction:")]
        public void OpenActionCalled (NSObject sender)
        {
            VisualElement      destVisualElement  = NSViewExtensions.FindVisualElement (NSApplication.SharedApplication.KeyWindow.FirstResponder);
            IFileMenuController   fileController  = destVisualElement.GetFileController();

            if(fileController != null)
            {
                fileController.GetFileDelegate().Open();
            }
        }

        [Action("openRecentAction:")]
        public void OpenRecentActionCalled (NSObject sender)
        {
            VisualElement      destVisualElement  = NSViewExtensions.FindVisualElement (NSApplication.SharedApplication.KeyWindow.FirstResponder);
            IFileMenuController   fileController  = destVisualElement.GetFileController();

            if(fileController != null)
            {
                fileController.GetFileDelegate().OpenRecent();
            }
        }

        [Action("closeAction:")]
        public void CloseActionCalled (NSObject sender)
        {
            // Closes the key window directly instead of going through a controller. Since the app
            // terminates after its last window closes, this also quits it.
            NSApplication.SharedApplication.KeyWindow.Close();
        }

        [Action("saveAction:")]
        public void SaveActionCalled (NSObject sender)
        {
            VisualElement      destVisualElement  = NSViewExtensions.FindVisualElement (NSApplication.SharedApplication.KeyWindow.FirstResponder);
            IFileMenuController   fileController  = destVisualElement.GetFileController();

            if(fileController != null)
            {
                fileController.GetFileDelegate().Save();
            }
        }

        [Action("saveAsAction:")]
        public void SaveAsActionCalled (NSObject sender)
        {
            VisualElement      destVisualElement  = NSViewExtensions.FindVisualElement (NSApplication.SharedApplication.KeyWindow.FirstResponder);
            IFileMenuController   fileController  = destVisualElement.GetFileController();

            if(fileController != null)
            {
                fileController.GetFileDelegate().SaveAs();
            }
        }

        [Action("pageSetupAction:")]
        public void PageSetupActionCalled (NSObject sender)
        {
            NSPrintInfo printInfo=NSPrintInfo.SharedPrintInfo;
            var pageLayout=new NSPageLayout();

            // Shows the page layout panel as a sheet on the key window for the shared print info.
            // The completion callback is empty, so no follow-up step runs afterwards.
            pageLayout.BeginSheet (printInfo,NSApplication.SharedApplication.KeyWindow,() => {});
        }

        [Action("printAction:")]
        public void PrintActionCalled (NSObject sender)
        {
            // Printing goes through the print controller kind, not the file controller.
            VisualElement      destVisualElement  = NSViewExtensions.FindVisualElement (NSApplication.SharedApplication.KeyWindow.FirstResponder);
            IPrintController  printController     = destVisualElement.GetPrintController();

            if(printController != null)
            {
                printController.GetPrintDelegate().Print();
            }
        }
        #endregion

        #region Help Menu

        /// <summary>
        /// Builds the Help menu in three groups separated by separators: help entries, licensing
        /// entries and links. Only First Steps has a key equivalent, Cmd+H.
        /// </summary>
        protected void CreateHelpMenu (NSMenu mainMenu)
        {
            var mainModelHelpMenuItem       = new NSMenuItem();
            mainMenu.AddItem (mainModelHelpMenuItem);

            var mainModelHelpMenu           = new NSMenu("Help");
            mainModelHelpMenu.SetSubmenu    (mainModelHelpMenu,mainModelHelpMenuItem);

            var firstStepsItem              = new NSMenuItem ("First Steps", new Selector("firstStepsAction:"), "h");
            mainModelHelpMenu.AddItem       (firstStepsItem);

            var documentationItem           = new NSMenuItem ("Documentation",new Selector("helpAction:"),"");
            mainModelHelpMenu.AddItem       (documentationItem);

            var supportItem                 = new NSMenuItem ("Support",new Selector("supportAction:"),"");
            mainModelHelpMenu.AddItem       (supportItem);
            mainModelHelpMenu.AddItem       (NSMenuItem.SeparatorItem);

            var registerItem                = new NSMenuItem ("Register...",new Selector("registerAction:"),"");
            mainModelHelpMenu.AddItem       (registerItem);

            var purchaseItem                = new NSMenuItem ("Purchase License...",new Selector("purchaseAction:"),"");
            mainModelHelpMenu.AddItem       (purchaseItem);
            mainModelHelpMenu.AddItem       (NSMenuItem.SeparatorItem);

            var homeItem                    = new NSMenuItem ("Home",new Selector("homeAction:"),"");
            mainModelHelpMenu.AddItem       (homeItem);

            var newsLetterItem              = new NSMenuItem ("Newsletter",new Selector("newsLetterAction:"),"");
            mainModelHelpMenu.AddItem       (newsLetterItem);

            var facebookItem                = new NSMenuItem ("Facebook",new Selector("facebookAction:"),"");
            mainModelHelpMenu.AddItem       (facebookItem);

            var twitterItem                 = new NSMenuItem ("Twitter",new Selector("twitterAction:"),"");
            mainModelHelpMenu.AddItem       (twitterItem);
        }

        [Action("firstStepsAction:")]
        public void FirstStepsActionCalled (NSObject sender)
        {
            // First Steps, documentation and support route to the help controller, register and
            // purchase to the register controller, and the link items to the social media
            // controller.
            VisualElement      destVisualElement  = NSViewExtensions.FindVisualElement (NSApplication.SharedApplication.KeyWindow.FirstResponder);
            IHelpMenuController  helpController   = destVisualElement.GetHelpController();

            if(helpController != null)
            {
                helpController.GetHelpDelegate().ShowFirstSteps();
            }
        }

        [Action("helpAction:")]
        public void HelpActionCalled (NSObject sender)
        {
            VisualElement      destVisualElement  = NSViewExtensions.FindVisualElement (NSApplication.SharedApplication.KeyWindow.FirstResponder);
            IHelpMenuController  helpController   = destVisualElement.GetHelpController();

            if(helpController != null)
            {
                helpController.GetHelpDelegate().ShowHelp();
            }
        }

        [Action("supportAction:")]
        public void SupportActionCalled (NSObject sender)
        {
            VisualElement      destVisualElement  = NSViewExtensions.FindVisualElement (NSApplication.SharedApplication.KeyWindow.FirstResponder);
            IHelpMenuController  helpController   = destVisualElement.GetHelpController();

            if(helpController != null)
            {
                helpController.GetHelpDelegate().ShowSupportPage();
            }
        }

        [Action("registerAction:")]
        public void RegisterActionCalled (NSObject sender)
        {            
            VisualElement       destVisualElement = NSViewExtensions.FindVisualElement (NSApplication.SharedApplication.KeyWindow.FirstResponder);
            IRegisterController registerController= destVisualElement.GetRegisterController();

            if (registerController != null)
            {
                registerController.GetRegisterDelegate().ShowRegisterPage();
            }
        }

        [Action("purchaseAction:")]
        public void PurchaseActionCalled (NSObject sender)
        {           
            VisualElement       destVisualElement = NSViewExtensions.FindVisualElement (NSApplication.SharedApplication.KeyWindow.FirstResponder);
            IRegisterController registerController= destVisualElement.GetRegisterController();

            if (registerController != null)
            {
                registerController.GetRegisterDelegate().ShowOrderPageAsync();
            }
        }

        [Action("homeAction:")]
        public void HomeActionCalled (NSObject sender)
        {
            VisualElement      destVisualElement    = NSViewExtensions.FindVisualElement (NSApplication.SharedApplication.KeyWindow.FirstResponder);
            ISocialMediaController socialController = destVisualElement.GetSocialMediaController();

            if (socialController != null)
            {
                socialController.GetSocialMediaDelegate().ShowHomePage ();
            }
        }

        [Action("newsLetterAction:")]
        public void NewsLetterActionCalled (NSObject sender)
        {
            VisualElement      destVisualElement    = NSViewExtensions.FindVisualElement (NSApplication.SharedApplication.KeyWindow.FirstResponder);
            ISocialMediaController socialController = destVisualElement.GetSocialMediaController();

            if (socialController != null)
            {
                socialController.GetSocialMediaDelegate().ShowNewsletter ();
            }
        }

        [Action("facebookAction:")]
        public void FacebookActionCalled (NSObject sender)
        {
            VisualElement      destVisualElement    = NSViewExtensions.FindVisualElement (NSApplication.SharedApplication.KeyWindow.FirstResponder);
            ISocialMediaController socialController = destVisualElement.GetSocialMediaController();

            if (socialController != null)
            {
                socialController.GetSocialMediaDelegate().ShowFacebook ();
            }
        }

        [Action("twitterAction:")]
        public void TwitterActionCalled (NSObject sender)
        {
            VisualElement      destVisualElement    = NSViewExtensions.FindVisualElement (NSApplication.SharedApplication.KeyWindow.FirstResponder);
            ISocialMediaController socialController = destVisualElement.GetSocialMediaController();

            if (socialController != null)
            {
                socialController.GetSocialMediaDelegate().ShowTwitter ();
            }
        }
        #endregion

        #region View Menu

        /// <summary>
        /// Builds the View menu and keeps its full-screen item in _fullScreenItem. The key
        /// equivalent "F" is uppercase and therefore means Cmd+Shift+F.
        /// </summary>
        protected void CreateViewMenu (NSMenu mainMenu)
        {
            var mainModelViewMenuItem       = new NSMenuItem();
            mainMenu.AddItem (mainModelViewMenuItem);

            var mainModelViewMenu           = new NSMenu ("View");
            mainModelViewMenu.SetSubmenu    (mainModelViewMenu,mainModelViewMenuItem);

            var actualSizeMenuItem          = new NSMenuItem ("Actual Size",new Selector("actualSizeAction:"),"0");
            mainModelViewMenu.AddItem       (actualSizeMenuItem);

            var zoomInMenuItem              = new NSMenuItem ("Zoom In",new Selector("zoomInAction:"),"+");
            mainModelViewMenu.AddItem       (zoomInMenuItem);

            var zoomOutMenuItem             = new NSMenuItem ("Zoom Out",new Selector("zoomOutAction:"),"-");
            mainModelViewMenu.AddItem       (zoomOutMenuItem);
            mainModelViewMenu.AddItem       (NSMenuItem.SeparatorItem);

            var fullScreenMenuItem          = new NSMenuItem ("Enter Full Screen",new Selector("fullScreenAction:"),"F");
            mainModelViewMenu.AddItem       (fullScreenMenuItem);

            this._fullScreenItem = fullScreenMenuItem;
        }

        [Action("actualSizeAction:")]
        public void ActualSizeActionCalled (NSObject sender)
        {
            // The size and zoom actions reach the view delegate of the focused element.
            VisualElement      destVisualElement  = NSViewExtensions.FindVisualElement (NSApplication.SharedApplication.KeyWindow.FirstResponder);
            IViewMenuController  viewController   = destVisualElement.GetViewController();

            if(viewController != null)
            {
                viewController.GetViewDelegate().ActualSize();
            }
        }

        [Action("zoomInAction:")]
        public void ZoomInActionCalled (NSObject sender)
        {
            VisualElement      destVisualElement  = NSViewExtensions.FindVisualElement (NSApplication.SharedApplication.KeyWindow.FirstResponder);
            IViewMenuController  viewController   = destVisualElement.GetViewController();

            if(viewController != null)
            {
                viewController.GetViewDelegate().ZoomIn();
            }
        }

        [Action("zoomOutAction:")]
        public void ZoomOutActionCalled (NSObject sender)
        {
            VisualElement      destVisualElement  = NSViewExtensions.FindVisualElement (NSApplication.SharedApplication.KeyWindow.FirstResponder);
            IViewMenuController  viewController   = destVisualElement.GetViewController();

            if(viewController != null)
            {
                viewController.GetViewDelegate().ZoomOut();
            }
        }

        [Action("fullScreenAction:")]
        public void FullScreenActionCalled (NSObject sender)
        {
            // The item is found by identifier in the live main menu. If no item has that
            // identifier, the window still toggles but no title changes.
            NSMenuItem fullScreenMenuItem = NSApplication.SharedApplication.MainMenu.FindItemByIdentifier ("menu_view_fullscreen");

            if(fullScreenMenuItem != null)
            {
                // The title is set before the toggle, from the current state. A window not yet in
                // full screen is about to enter it, so the item shows the exit text, and the other
                // way round.
                if (window.IsFullScreenMode() == false)
                {
                    // Uses library strings, unlike the app strings in InitMainMenu, and passes
                    // null as the second argument.
                    fullScreenMenuItem.Title = I18nManager.Current.GetLocalizeLibString("Menu_ExitFullScreen", null);
                }
                else
                {
                    fullScreenMenuItem.Title = I18nManager.Current.GetLocalizeLibString("Menu_EnterFullScreen", null);
                }
            }
            // Toggles the window owned by this delegate, not whichever window is key.
            window.ToggleFullScreen (sender);
        }
        #endregion

        #region Window Menu

        /// <summary>
        /// Builds the Window menu with standard AppKit selectors. No method in this class answers
        /// them, so the responder chain delivers them to the key window or to the application.
        /// </summary>
        protected void CreateWindowMenu (NSMenu mainMenu)
        {
            var      mainModelWindowMenuItem       = new NSMenuItem();
            mainMenu.AddItem (mainModelWindowMenuItem);

            var      mainModelWindowMenu           = new NSMenu("Window");
            mainModelWindowMenu.SetSubmenu        (mainModelWindowMenu,mainModelWindowMenuItem);

            var      minimizeMenuItem              = new NSMenuItem ("Minimize",new Selector("performMiniaturize:"),"m");
            mainModelWindowMenu.AddItem           (minimizeMenuItem);

            var      zoomMenuItem                  = new NSMenuItem ("Zoom",new Selector("performZoom:"),"");
            mainModelWindowMenu.AddItem           (zoomMenuItem);

            mainModelWindowMenu.AddItem           (NSMenuItem.SeparatorItem);

            var      bringToFrontMenuItem          = new NSMenuItem ("Bring All to Front",new Selector("arrangeInFront:"),"");
            mainModelWindowMenu.AddItem           (bringToFrontMenuItem);
        }
        #endregion
    }
}
