/*
 * Contracts between menus and the elements that serve them. Each controller interface hands out a
 * delegate that carries the actual menu actions, so an element can pass that work to another
 * object. IMenuController and IStyleController have no members; only their presence on a type
 * carries meaning.
 */
using System.Collections;
using PCLExt.FileStorage;

namespace GUI.Interfaces
{
    /// <summary>Marks an element that handles menu commands; the menu finds controllers up the parent chain.</summary>
    public interface IMenuController { }

    /// <summary>Marks an element whose style sheets follow the light/dark mode.</summary>
    public interface IStyleController { }

    public interface IServiceController
    {
        /// <summary>
        /// Takes a service name and a non-generic dictionary of properties, so the keys and values
        /// are untyped.
        /// </summary>
        void SendServiceRequest(string serviceName, IDictionary properties);
    }

    public interface IAppMenuDelegate
    {
        /// <summary>
        /// Like ShowOrderPageAsync, this returns void despite its name, so a caller cannot await
        /// its completion.
        /// </summary>
        void ShowAboutDialogAsync();
        void ShowPreferencesAsync();
    }

    public interface IAppMenuController { IAppMenuDelegate GetAppMenuDelegate(); }

    public interface IEditMenuDelegate
    {
        void Undo();
        void Redo();
        void Cut();
        void Copy();
        void Paste();
        void Delete();
        void SelectAll();
        void Find();
        void Replace();
    }

    public interface IEditMenuController { IEditMenuDelegate GetEditDelegate(); }

    public interface IFileMenuDelegate
    {
        void New();
        void Open();
        void OpenRecent();
        void Save();
        void SaveAs();
        /// <summary>
        /// Unlike the other members, it gets its file, a PCLExt.FileStorage IFile, from the caller.
        /// </summary>
        void ReadFile(IFile file);
    }

    public interface IFileMenuController { IFileMenuDelegate GetFileDelegate(); }

    public interface IViewMenuDelegate
    {
        void ActualSize();
        void ZoomIn();
        void ZoomOut();
    }

    public interface IViewMenuController { IViewMenuDelegate GetViewDelegate(); }

    public interface IHelpDelegate
    {
        void ShowFirstSteps();
        void ShowHelp();
        void ShowSupportPage();
        void ShowPrivacyPolicy();
    }

    public interface IHelpMenuController { IHelpDelegate GetHelpDelegate(); }

    public interface IPrintDelegate { void Print(); }

    public interface IPrintController { IPrintDelegate GetPrintDelegate(); }

    public interface ISocialMediaDelegate
    {
        void ShowHomePage();
        void ShowNewsletter();
        void ShowFacebook();
        void ShowTwitter();
    }

    public interface ISocialMediaController { ISocialMediaDelegate GetSocialMediaDelegate(); }

    public interface IRegisterDelegate
    {
        void ShowRegisterPage();
        void ShowOrderPageAsync();
    }

    public interface IRegisterController { IRegisterDelegate GetRegisterDelegate(); }
}
