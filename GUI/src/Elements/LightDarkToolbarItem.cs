/*
 * A toolbar item holding one icon for light mode and one for dark mode, showing one of them
 * through the inherited Icon according to IsLightMode. Changing the mode, or the icon of the
 * current mode, updates Icon at once. Changing the other mode's icon only stores it.
 */
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace GUI.Elements
{
    public class LightDarkToolbarItem : ToolbarItem
    {
        public static readonly BindableProperty DarkIconProperty = BindableProperty.Create("DarkIcon", typeof(FileImageSource), typeof(LightDarkToolbarItem), default(FileImageSource), BindingMode.OneWay);

        public static readonly BindableProperty LightIconProperty = BindableProperty.Create("LightIcon", typeof(FileImageSource), typeof(LightDarkToolbarItem), default(FileImageSource), BindingMode.OneWay);

        /// <summary>
        /// Default is false, but both constructors set it to true, so items start in light mode.
        /// </summary>
        public static readonly BindableProperty IsLightModeProperty = BindableProperty.Create("IsLightMode", typeof(bool), typeof(LightDarkToolbarItem), false, BindingMode.OneWay);

        public FileImageSource DarkIcon
        {
            get
            {
                return (FileImageSource)GetValue(DarkIconProperty);
            }
            set
            {
                SetValue(DarkIconProperty, value);
            }
        }

        public FileImageSource LightIcon
        {
            get
            {
                return (FileImageSource)GetValue(LightIconProperty);
            }
            set
            {
                SetValue(LightIconProperty, value);
            }
        }

        public bool IsLightMode
        {
            get
            {
                return (bool)GetValue(IsLightModeProperty);
            }
            set
            {
                SetValue(IsLightModeProperty, value);
            }
        }

        public LightDarkToolbarItem()
        {
            this.IsLightMode = true;
        }

        /// <summary>
        /// The base constructor already receives lightIcon as the item's icon; the casts rely on
        /// the library's conversion from a file name string.
        /// </summary>
        public LightDarkToolbarItem(string name, string lightIcon, string darkIcon, Action activated, ToolbarItemOrder order = ToolbarItemOrder.Default, int priority = 0)
            : base(name, lightIcon, activated, order, priority)
        {
            this.LightIcon = (FileImageSource)lightIcon;
            this.DarkIcon = (FileImageSource)darkIcon;
            this.IsLightMode = true;
            // Clears the text that the base constructor set from name.
            this.Text = null;
        }

        /// <summary>
        /// Lets callers re-apply the current mode's icon without touching IsLightMode.
        /// </summary>
        public void Update()
        {
            SwitchIcon(IsLightMode);
        }

        protected void SwitchIcon(bool isLightMode)
        {
            if (isLightMode)
            {
                this.Icon = LightIcon;
            }
            else
            {
                this.Icon = DarkIcon;
            }
        }

        /// <summary>
        /// Handles the three properties here and passes all others on; a LightIcon or DarkIcon
        /// change reaches Icon only when that icon belongs to the current mode.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (propertyName == IsLightModeProperty.PropertyName)
            {
                SwitchIcon(IsLightMode);
            }
            else if (propertyName == LightIconProperty.PropertyName)
            {
                if (IsLightMode)
                {
                    this.Icon = LightIcon;
                }
            }
            else if (propertyName == DarkIconProperty.PropertyName)
            {
                if (!IsLightMode)
                {
                    this.Icon = DarkIcon;
                }
            }
            else
            {
                base.OnPropertyChanged(propertyName);
            }
        }
    }
}
