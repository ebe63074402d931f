/*
 * A menu control that keeps its bindable MenuSource mirrored into the inner MenuList view and
 * turns button clicks into ItemTapped and ItemSelected events. The clicked button's BindingContext
 * stands for the menu item.
 */
using System.Collections;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GUI.Controls
{
	[XamlCompilation( XamlCompilationOptions.Compile )]
	public partial class MenuListView : ContentView
	{
		/// <summary>
		/// The default List is created once here, so every MenuListView that never sets MenuSource
		/// shares that one instance.
		/// </summary>
		public static readonly BindableProperty MenuSourceProperty = BindableProperty.Create( "MenuSource", typeof( IEnumerable ), typeof( MenuListView ), new System.Collections.Generic.List<Elements.MenuItem>(), BindingMode.TwoWay );
		public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(MenuListView),Color.Default,BindingMode.OneWay);
		public IEnumerable MenuSource { get { return (IEnumerable)GetValue( MenuSourceProperty ); } set { SetValue( MenuSourceProperty , value ); } }

		public Color TextColor { get { return (Color)GetValue( TextColorProperty ); } set { SetValue( TextColorProperty , value ); } }

		public event System.EventHandler<SelectedItemChangedEventArgs> ItemSelected;
		public event System.EventHandler<ItemTappedEventArgs> ItemTapped;
		
		public MenuListView()
		{
			InitializeComponent();
		}

		protected override void OnPropertyChanged( [CallerMemberName] string propertyName = null )
		{
			base.OnPropertyChanged( propertyName );

			// MenuList.ItemsSource is only assigned here, so setting MenuSource is how the shown
			// list gets replaced.
			if ( propertyName == MenuSourceProperty.PropertyName )
			{
				MenuList.ItemsSource = this.MenuSource;
			}
		}

		void OnContentButtonClicked( object sender , System.EventArgs e )
		{
			// The sender must be a BindableObject, or this cast throws.
			var mi = ( ( BindableObject ) sender ).BindingContext;
			// The item is passed as both group and item, and ItemTapped is raised before
			// ItemSelected.
			ItemTapped?.Invoke( this , new ItemTappedEventArgs( mi , mi ) );
			ItemSelected?.Invoke( this , new SelectedItemChangedEventArgs( mi ) );
		}
	}
}
