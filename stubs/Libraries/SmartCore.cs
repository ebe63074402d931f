// Stand-in for the maker's Smart.Core / Smart.Forms / Smart.Forms.UI libraries (not served by any registry):
// commands, view-model bases, the page <-> page-model pairing with its page cache, and the file picker contract.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Smart.Core
{
    public class BaseCommand : ICommand
    {
        readonly Action<object> _execute;
        readonly Func<object, bool> _canExecute;
        public BaseCommand(Action<object> execute, Func<object, bool> canExecute = null) { _execute = execute; _canExecute = canExecute; }
        public event EventHandler CanExecuteChanged;
        public bool CanExecute(object parameter) => _canExecute?.Invoke(parameter) ?? true;
        public void Execute(object parameter) => _execute(parameter);
        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public interface IPageVisibilityChange
    {
        void OnAppearing();
        void OnDisappearing();
    }

    /// <summary>A page that shows the page model TModel.</summary>
    public interface IBasePage<TModel> { }

    /// <summary>A view that shows the view model TModel.</summary>
    public interface IBaseView<TModel> { }

    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            RaisePropertyChanged(propertyName);
            return true;
        }
    }

    public abstract class BasePageModel : BaseViewModel, IPageVisibilityChange
    {
        readonly Dictionary<string, object> _fields = new Dictionary<string, object>();

        protected BasePageModel() { PropertyChanged += (sender, args) => OnPropertyChanged(sender, args); }

        public virtual void OnAppearing() { }
        public virtual void OnDisappearing() { }
        public virtual void OnSleep() { }
        public virtual void OnPropertyChanged(object sender, PropertyChangedEventArgs args) { }

        protected T GetField<T>(string propertyName) => _fields.TryGetValue(propertyName, out var value) ? (T)value : default;

        protected bool SetField<T>(T value, string propertyName)
        {
            if (_fields.TryGetValue(propertyName, out var old) && EqualityComparer<T>.Default.Equals((T)old, value)) return false;
            _fields[propertyName] = value;
            RaisePropertyChanged(propertyName);
            return true;
        }
    }

    /// <summary>Creates page models and views: a new instance on every call.</summary>
    public static class SmartCoreIoC
    {
        public static T Resolve<T>() => (T)Activator.CreateInstance(typeof(T), true);
    }
}

namespace Smart.Forms
{
    using Smart.Core;

    public static class PageCache
    {
        static readonly Dictionary<Type, Page> Pages = new Dictionary<Type, Page>();

        internal static void Add(Type model, Page page) => Pages[model] = page;

        /// <summary>The page that implements IBasePage&lt;TModel&gt;, created once, with a new TModel as its binding context.</summary>
        public static Page GetPageFromCache<TModel>(this object owner)
        {
            if (Pages.TryGetValue(typeof(TModel), out var page)) return page;
            var pageInterface = typeof(IBasePage<TModel>);
            var type = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
                .SelectMany(a => { try { return a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .FirstOrDefault(t => !t.IsAbstract && typeof(Page).IsAssignableFrom(t) && pageInterface.IsAssignableFrom(t))
                ?? throw new InvalidOperationException("No page for " + typeof(TModel).FullName);
            page = (Page)Activator.CreateInstance(type);
            if (!(page.BindingContext is TModel)) page.BindingContext = SmartCoreIoC.Resolve<TModel>();
            Pages[typeof(TModel)] = page;
            return page;
        }

        public static TModel GetPageModel<TModel>(this object owner) => (TModel)GetPageFromCache<TModel>(owner).BindingContext;
    }

    public abstract class BaseMasterDetailPage<TModel> : MasterDetailPage, IBasePage<TModel>
    {
        protected BaseMasterDetailPage()
        {
            BindingContext = SmartCoreIoC.Resolve<TModel>();
            PageCache.Add(typeof(TModel), this);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            (BindingContext as IPageVisibilityChange)?.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            (BindingContext as IPageVisibilityChange)?.OnDisappearing();
        }
    }
}

namespace Smart.Forms.UI
{
    using PCLExt.FileStorage;

    /// <summary>Open and save panels of the platform, registered with DependencyService.</summary>
    public interface IFilePicker
    {
        Task<IFile> PickSingleFileAsync(IDictionary<string, IList<string>> fileTypes);
        Task<IFile> PickSaveFileAsync(IDictionary<string, IList<string>> fileTypes);
    }

    public static class FilePicker
    {
        public static IFilePicker Current => DependencyService.Get<IFilePicker>();
    }
}
