/*
 * Keeps a BoxView painted in its parent's background color: white until it has a View parent, then
 * tracking that parent's BackgroundColor changes.
 */
using Xamarin.Forms;

namespace GUI.Controls
{
    public class Expander : BoxView
    {
        View _parent;

        public Expander()
        {
            BackgroundColor = Color.White;
        }

        protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (propertyName == "Parent")
            {
                UpdateParent();
            }

            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Unhooks the previous parent before taking the new one, so a detached parent no longer
        /// drives this view. When the new parent is not a View, no handler is attached and the last
        /// copied colors stay.
        /// </summary>
        private void UpdateParent()
        {
            if (_parent != null)
            {
                _parent.PropertyChanged -= OnParentPropertyChanged;
            }

            _parent = Parent as View;

            if (_parent != null)
            {
                _parent.PropertyChanged += OnParentPropertyChanged;
            }

            if (_parent != null)
            {
                this.Color = _parent.BackgroundColor;
                this.BackgroundColor = _parent.BackgroundColor;
            }
        }

        private void OnParentPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == VisualElement.BackgroundColorProperty.PropertyName)
            {
                this.Color = _parent.BackgroundColor;
                this.BackgroundColor = _parent.BackgroundColor;
            }
        }
    }
}
