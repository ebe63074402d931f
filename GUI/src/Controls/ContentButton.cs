/*
 * Builds a button that can show any view as its content by stacking two children in a Grid: an
 * inner JButton that receives the click events, and a ContentView added after it so it draws on
 * top. Border, background, corner radius and command values are stored on this control and copied
 * to the inner button as each one changes. The inner button's press, release and click events are
 * re-raised from here. The content shrinks slightly while pressed, and on click the command of an
 * attached click or tap gesture recognizer runs.
 */
using System;
using System.Windows.Input;
using System.Runtime.CompilerServices;
using GUI.Extensions;
using Xamarin.Forms;

namespace GUI.Controls
{
	[ContentProperty("Content")]
	public class ContentButton : Grid, IBorderElement
	{
		public static readonly BindableProperty BackgroundColorProperty =
			BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(ContentButton), Color.Transparent,
									BindingMode.OneWay);

		public static readonly BindableProperty BorderColorProperty =
			BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(ContentButton), new Color(),
									BindingMode.OneWay);

		public static readonly BindableProperty BorderRadiusProperty =
			BindableProperty.Create("BorderRadius", typeof(int), typeof(ContentButton), 0,
									BindingMode.OneWay);

		public static readonly BindableProperty CornerRadiusProperty =
			BindableProperty.Create(nameof(CornerRadius), typeof(int), typeof(ContentButton), 0,
									BindingMode.OneWay);

		public static readonly BindableProperty BorderWidthProperty =
			BindableProperty.Create(nameof(BorderWidth), typeof(double), typeof(ContentButton), -1.0,
									BindingMode.OneWay);

		public static readonly BindableProperty CommandProperty =
			BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ContentButton), null,
									BindingMode.OneWay);

		public static readonly BindableProperty CommandParameterProperty =
			BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(ContentButton), null,
									BindingMode.OneWay);

		JButton _button;
		ContentView _contentView;

		/// <summary>
		/// Handlers are attached before the children are added. The order of Children.Add matters,
		/// since the later child is laid over the earlier one in the same cell.
		/// </summary>
		public ContentButton()
		{
			_button = new JButton();
			_contentView = new ContentView();
			_button.Clicked += OnClicked;
			_button.Pressed += OnPressed;
			_button.Released += OnReleased;
			Children.Add(_button);
			Children.Add(_contentView);
		}

		public Color BorderColor
		{
			get { return (Color)GetValue(BorderColorProperty); }
			set { SetValue(BorderColorProperty, value); }
		}

		[Obsolete("BorderRadius is obsolete as of 2.5.0. Please use CornerRadius instead.")]
		public int BorderRadius
		{
			get { return (int)GetValue(BorderRadiusProperty); }
			set { SetValue(BorderRadiusProperty, value); }
		}

		public int CornerRadius
		{
			get { return (int)GetValue(CornerRadiusProperty); }
			set { SetValue(CornerRadiusProperty, value); }
		}

		public double BorderWidth
		{
			get { return (double)GetValue(BorderWidthProperty); }
			set { SetValue(BorderWidthProperty, value); }
		}

		public ICommand Command
		{
			get { return (ICommand)GetValue(CommandProperty); }
			set { SetValue(CommandProperty, value); }
		}

		public object CommandParameter
		{
			get { return GetValue(CommandParameterProperty); }
			set { SetValue(CommandParameterProperty, value); }
		}

		public event EventHandler Clicked;
		public event EventHandler Pressed;
		public event EventHandler Released;

		/// <summary>
		/// Each non-null view assigned here is passed to SetInputTransparent(true) after it is
		/// placed in the content view; assigning null skips that call.
		/// </summary>
		public View Content
		{
			get { return _contentView.Content; }
			set
			{
				_contentView.Content = value;
				
				if(_contentView.Content != null)
				{
					_contentView.Content.SetInputTransparent(true);
				}
			}
		}

		public Color BackgroundColor
		{
			get { return (Color)GetValue(BackgroundColorProperty); }
			set { SetValue(BackgroundColorProperty, value); }
		}

		/// <summary>
		/// Raises Pressed with the inner button as sender, then shrinks the content to 95 percent;
		/// OnReleased restores scale 1.
		/// </summary>
		void OnPressed(object sender, EventArgs e)
		{
			Pressed?.Invoke(sender, e);
            _contentView.Scale = .95d;
		}

		void OnReleased(object sender, EventArgs e)
		{
			Released?.Invoke(sender, e);
            _contentView.Scale = 1;
        }

		/// <summary>
		/// Walks GestureRecognizers in order and runs the command of the first click or tap
		/// recognizer whose command is not null, then stops. Recognizers of other kinds or with no
		/// command are skipped. Clicked is raised afterwards whether or not a command ran, with the
		/// inner button as sender rather than this control.
		/// </summary>
		void OnClicked(object sender, EventArgs e)
		{
			foreach (var gesture in GestureRecognizers)
			{
				var clickGesture = gesture as ClickGestureRecognizer;
				if (clickGesture != null)
				{
					if (clickGesture.Command == null)
						continue;

					clickGesture.Command.Execute(clickGesture.CommandParameter);
					break;
				}

				var tapGesture = gesture as TapGestureRecognizer;
				if (tapGesture != null)
				{
					if (tapGesture.Command == null)
						continue;

					tapGesture.Command.Execute(tapGesture.CommandParameter);
					break;
				}
			}

			Clicked?.Invoke(sender, e);
		}

		/// <summary>
		/// Copies the changed value to the inner button by property name. Values still at their
		/// defaults are not copied, because no change is raised for them. BorderRadius and
		/// CornerRadius both write the button's CornerRadius, so whichever changed last decides it.
		/// </summary>
		protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			if (propertyName == BorderColorProperty.PropertyName)
				_button.BorderColor = BorderColor;

			else if (propertyName == BackgroundColorProperty.PropertyName)
				_button.BackgroundColor = BackgroundColor;

			else if (propertyName == BorderRadiusProperty.PropertyName)
				_button.CornerRadius = BorderRadius;

			else if (propertyName == CornerRadiusProperty.PropertyName)
				_button.CornerRadius = CornerRadius;

			else if (propertyName == BorderWidthProperty.PropertyName)
				_button.BorderWidth = BorderWidth;

			else if (propertyName == CommandProperty.PropertyName)
				_button.Command = Command;

			else if (propertyName == CommandParameterProperty.PropertyName)
				_button.CommandParameter = CommandParameter;

			base.OnPropertyChanged(propertyName);
		}

		public void OnBorderColorPropertyChanged(Color oldValue, Color newValue)
		{
		}

		/// <summary>
		/// These IBorderElement members report the bindable defaults and whether each property has
		/// been set; IsBackgroundSet checks the same BackgroundColorProperty as
		/// IsBackgroundColorSet.
		/// </summary>
		int IBorderElement.CornerRadiusDefaultValue => (int)CornerRadiusProperty.DefaultValue;

		Color IBorderElement.BorderColorDefaultValue => (Color)BorderColorProperty.DefaultValue;

		double IBorderElement.BorderWidthDefaultValue => (double)BorderWidthProperty.DefaultValue;

		bool IBorderElement.IsCornerRadiusSet() => IsSet(CornerRadiusProperty);

		bool IBorderElement.IsBackgroundColorSet() => IsSet(BackgroundColorProperty);

		bool IBorderElement.IsBorderColorSet() => IsSet(BorderColorProperty);

		bool IBorderElement.IsBorderWidthSet() => IsSet(BorderWidthProperty);

		bool IBorderElement.IsBackgroundSet() => IsSet(BackgroundColorProperty);
	}
}
