/*
 * Extends the light/dark toolbar item with a three-state on/off flag and four icons, one for each
 * pairing of on/off with light/dark. When the flag or one of these icons changes, the matching
 * pair is copied into the inherited LightIcon and DarkIcon. The base change handling then picks
 * the shown Icon by light mode. A click flips the flag.
 */
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace GUI.Elements
{
    public class LightDarkToggleItem : LightDarkToolbarItem
    {
        /// <summary>
        /// Nullable: null is a third state that Toggle keeps as null and Switch ignores, so the
        /// icons stay as last set.
        /// </summary>
        public static readonly BindableProperty IsOnProperty = BindableProperty.Create("IsOn", typeof(bool?), typeof(LightDarkToggleItem), default(bool?), BindingMode.OneWay);

        public static readonly BindableProperty OnDarkIconProperty = BindableProperty.Create("OnDarkIcon", typeof(FileImageSource), typeof(LightDarkToggleItem), default(FileImageSource), BindingMode.OneWay);

        public static readonly BindableProperty OnLightIconProperty = BindableProperty.Create("OnLightIcon", typeof(FileImageSource), typeof(LightDarkToggleItem), default(FileImageSource), BindingMode.OneWay);

        public static readonly BindableProperty OffDarkIconProperty = BindableProperty.Create("OffDarkIcon", typeof(FileImageSource), typeof(LightDarkToggleItem), default(FileImageSource), BindingMode.OneWay);

        public static readonly BindableProperty OffLightIconProperty = BindableProperty.Create("OffLightIcon", typeof(FileImageSource), typeof(LightDarkToggleItem), default(FileImageSource), BindingMode.OneWay);

        public FileImageSource OnDarkIcon 
        {
            get
            {
                return (FileImageSource)GetValue(OnDarkIconProperty);
            }
            set
            {
                SetValue(OnDarkIconProperty, value);
            }
        }

        public FileImageSource OnLightIcon
        {
            get
            {
                return (FileImageSource)GetValue(OnLightIconProperty);
            }
            set
            {
                SetValue(OnLightIconProperty, value);
            }
        }

        public FileImageSource OffDarkIcon 
        {
            get
            {
                return (FileImageSource)GetValue(OffDarkIconProperty);
            }
            set
            {
                SetValue(OffDarkIconProperty, value);
            }
        }

        public FileImageSource OffLightIcon
        {
            get
            {
                return (FileImageSource)GetValue(OffLightIconProperty);
            }
            set
            {
                SetValue(OffLightIconProperty, value);
            }
        }            

        public bool? IsOn
        {
            get
            {
                return (bool?)GetValue(IsOnProperty);
            }
            set
            {
                SetValue(IsOnProperty, value);
            }
        }

        public LightDarkToggleItem() : base()
        {
            this.Clicked += OnClicked;
            // Passes the item itself to any command bound to it, so a handler can read IsOn.
            this.CommandParameter = this;
        }

        private void OnClicked(object sender, EventArgs e)
        {
            Toggle();
        }

        /// <summary>
        /// IsOn and the four on/off icons are handled here. Every other property, including
        /// LightIcon and DarkIcon, goes to the base handler, which updates Icon when the changed
        /// icon matches the current mode.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (propertyName == IsOnProperty.PropertyName)
            {
                Switch(IsOn);
            }
            else if (propertyName == OnLightIconProperty.PropertyName)
            {
                // A null flag counts as on here, so on icons show until the flag is first set to
                // false; the off icons below need an explicit false.
                if (!IsOn.HasValue || IsOn.Value)
                {
                    LightIcon = this.OnLightIcon;
                    // Update picks Icon from LightIcon or DarkIcon by IsLightMode, so a new light
                    // icon set while in dark mode leaves Icon unchanged.
                    Update();
                }
            }
            else if (propertyName == OffLightIconProperty.PropertyName)
            {
                if (IsOn.HasValue && !IsOn.Value)
                {
                    LightIcon = this.OffLightIcon;
                    Update();
                }
            }
            else if (propertyName == OnDarkIconProperty.PropertyName)
            {
                if (!IsOn.HasValue || IsOn.Value)
                {
                    DarkIcon = this.OnDarkIcon;
                    Update();
                }
            }
            else if (propertyName == OffDarkIconProperty.PropertyName)
            {
                if (IsOn.HasValue && !IsOn.Value)
                {
                    DarkIcon = this.OffDarkIcon;
                    Update();
                }
            }
            else
            {
                base.OnPropertyChanged(propertyName);
            }
        }

        public void Toggle()
        {
            // Switch applies the icons before IsOn is written, and writing IsOn reaches
            // OnPropertyChanged, which calls Switch again with the same value. Example: false
            // becomes true and the on pair is applied; null stays null and nothing changes.
            this.Switch(IsOn.HasValue ? !IsOn.Value : (bool?)null);
            this.IsOn = IsOn.HasValue ? !IsOn.Value : (bool?)null;
        }

        /// <summary>
        /// Copies the on or off pair into LightIcon and DarkIcon, from which the base class picks
        /// Icon; null leaves both untouched.
        /// </summary>
        public void Switch(bool? isOn)
        {
            if (isOn.HasValue)
            {
                if (isOn.Value)
                {
                    LightIcon = this.OnLightIcon;
                    DarkIcon = this.OnDarkIcon;
                }
                else
                {
                    LightIcon = this.OffLightIcon;
                    DarkIcon = this.OffDarkIcon;
                }
            }
        }
    }
}
