using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using GUI.Models;
using Xamarin.Forms;

namespace GUI.Controls
{
    /// <summary>
    /// Class containing all languages to pick from (Control)
    /// </summary>
    public class LanguagePicker : JPicker
    {
        /// <summary>
        /// Holding all language informations
        /// </summary>
        public static readonly BindableProperty SelectedLanguageProperty = BindableProperty.Create(nameof(SelectedLanguage), typeof(LanguageModel.Language), typeof(LanguagePicker), null, BindingMode.TwoWay);
        public static readonly BindableProperty LanguageCodeProperty = BindableProperty.Create(nameof(LanguageCode), typeof(string), typeof(LanguagePicker), null, BindingMode.TwoWay);
        public static readonly BindableProperty ItemColorProperty = BindableProperty.Create(nameof(ItemColor), typeof(Color), typeof(LanguagePicker), Color.Black, BindingMode.TwoWay);
        public static readonly BindableProperty LanguageChangeCommandProperty = BindableProperty.Create(nameof(LanguageChangeCommand), typeof(ICommand), typeof(LanguagePicker), null, BindingMode.TwoWay);
        public event EventHandler SelectedLanguageChanged;
        /// <summary>
        /// Static, so every picker shares one model and one AutomaticLanguage object. Contains and
        /// Remove below look for that shared object.
        /// </summary>
        static LanguageModel languageModel = new LanguageModel();
        /// <summary>
        /// Gets or sets the color of the item.
        /// </summary>
        /// <value>The color of the item.</value>
        public Color ItemColor
        {
            get { return (Color)GetValue(ItemColorProperty); }
            set { SetValue(ItemColorProperty, value); }
        }
        /// <summary>
        /// Gets or sets the selected language
        /// </summary>
        /// <value>The selected language.</value>
        public LanguageModel.Language SelectedLanguage
        {
            get { return (LanguageModel.Language)GetValue(SelectedLanguageProperty); }
            set
            {
                SetValue(SelectedLanguageProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the language code
        /// </summary>
        /// <value>The language code.</value>
        public string LanguageCode
        {
            get { return (string)GetValue(LanguageCodeProperty); }
            set { SetValue(LanguageCodeProperty, value); }
        }
        /// <summary>
        /// Gets or sets the language change command.
        /// </summary>
        /// <value>The language change command.</value>
        public ICommand LanguageChangeCommand
        {
            get { return (ICommand)GetValue(LanguageChangeCommandProperty); }
            set { SetValue(LanguageChangeCommandProperty, value); }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="T:GUI.Controls.LanguagePicker"/> has
        /// an automatic item.
        /// </summary>
        /// <value><c>true</c> if has automatic item; otherwise, <c>false</c>.</value>
        public bool HasAutomaticItem
        {
            // Uses the ItemsSource assigned in the constructor. If ItemsSource is replaced with
            // null, this throws.
            get { return ItemsSource.Contains(languageModel.AutomaticLanguage); }
        }
        /// <summary>
        /// Constructor
        /// </summary>
        public LanguagePicker()
        {
            ItemsSource = languageModel.LanguagesCopy;
            // Items are shown through their Display value passed through LanguageConverter.
            ItemDisplayBinding = new Binding("Display", BindingMode.OneWay, new LanguageModel.LanguageConverter());
        }
        /// <summary>
        /// Raises the selected item changed then event
        /// </summary>
        public void OnSelectedItemChanged()
        {
            // The event fires before the command. The command receives SelectedLanguage, which may
            // be null. This is only raised when a caller invokes it.
            SelectedLanguageChanged?.Invoke(this, EventArgs.Empty);
            LanguageChangeCommand?.Execute(SelectedLanguage);
        }
        /// <summary>
        /// Handles the property changed event
        /// </summary>
        /// <param name="propertyName">Property name.</param>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // A new LanguageCode selects the item whose Code matches it, or nothing when no item
            // matches.
            if (propertyName == LanguageCodeProperty.PropertyName)
            {
                LanguageModel.Language actualLanguage = null;
                foreach (var item in ItemsSource)
                {
                    actualLanguage = item as LanguageModel.Language;
                    if (actualLanguage != null && actualLanguage.Code == LanguageCode)
                        break;
                }
                if (actualLanguage?.Code != LanguageCode)
                    actualLanguage = null;

                // The inequality check stops a loop. Setting SelectedItem re-enters this method
                // and writes LanguageCode again, so it is only assigned when it differs.
                if (SelectedItem != actualLanguage)
                    SelectedItem = actualLanguage;
                base.OnPropertyChanged(propertyName);
            }
            else if (propertyName == SelectedLanguageProperty.PropertyName)
            {
                // Keeps SelectedItem in step with a bound SelectedLanguage. The guard avoids
                // needless re-entry.
                if (SelectedItem != SelectedLanguage)
                {
                    SelectedItem = SelectedLanguage;
                }
                base.OnPropertyChanged(propertyName);
            }
            else if (propertyName == SelectedItemProperty.PropertyName)
            {
                // A null or non-language selection leaves LanguageCode and SelectedLanguage
                // unchanged.
                var lang = SelectedItem as LanguageModel.Language;
                if (lang != null)
                {
                    LanguageCode = lang.Code;
                    SelectedLanguage = lang;
                }
                base.OnPropertyChanged(propertyName);
            }
            else
                base.OnPropertyChanged(propertyName);
        }
        /// <summary>
        /// Adds the automatic item to the list.
        /// </summary>
        public void AddAutomaticItem()
        {
            // The check prevents a duplicate entry, and index 0 keeps the automatic choice first.
            // ItemsSource must be a list that allows inserts.
            if (!HasAutomaticItem)
                ItemsSource.Insert(0, languageModel.AutomaticLanguage);
        }
        /// <summary>
        /// Removes the automatic item from the list.
        /// </summary>
        public void RemoveAutomaticItem()
        {
            // With a List, this has no effect when the automatic item is absent.
            ItemsSource.Remove(languageModel.AutomaticLanguage);
        }
    }
}
