/*
 * Page for a master menu that loads its XAML layout, exposes the menu list through a public field
 * and sets its icon.
 */
using Smart.Core;
using JustTranslate.ViewModels;
using GUI.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JustTranslate.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppShellMaster : ContentPage, IBasePage<AppShellMasterViewModel> {
        public MenuListView ListView;

        public AppShellMaster() {
            InitializeComponent();
            // This must follow InitializeComponent, which assigns the XAML-named
            // MenuItemsListView; before that call it is null.
            ListView = MenuItemsListView;
            Icon = "3bar.png";
        }
    }
}
