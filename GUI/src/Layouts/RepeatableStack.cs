/*
 * Two layouts. RepeatableStack turns each item of ItemsSource into a child view made from
 * ItemTemplate, and it rebuilds all children whenever the source, the template or the contents of
 * an observable source change. WrapLayout is a FlexLayout set to wrap: Orientation chooses row or
 * column, and ColumnSpacing becomes a right margin on each child.
 */
using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace GUI.Layouts
{
    /// <summary>A stack that shows one view, made from ItemTemplate (or its selector), per item of ItemsSource.</summary>
    public class RepeatableStack : StackLayout
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(RepeatableStack), null, propertyChanged: OnItemsSourceChanged);
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(RepeatableStack), null, propertyChanged: (b, o, n) => ((RepeatableStack)b).Rebuild());

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }

        static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var stack = (RepeatableStack)bindable;
            // Detaching from the old collection stops it from rebuilding this stack after it has
            // been replaced.
            if (oldValue is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= stack.OnCollectionChanged;
            if (newValue is INotifyCollectionChanged newCollection)
                newCollection.CollectionChanged += stack.OnCollectionChanged;
            stack.Rebuild();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Rebuild();

        /// <summary>
        /// Clears and recreates every child on each change, so adding one item to a list of 50
        /// builds 51 views, and the views made before are dropped.
        /// </summary>
        void Rebuild()
        {
            Children.Clear();
            if (ItemsSource == null || ItemTemplate == null)
                return;
            foreach (var item in ItemsSource)
            {
                // A DataTemplateSelector picks a template for each item. When the choice is null
                // or its content is not a View, that item is skipped.
                var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
                if (template?.CreateContent() is View view)
                {
                    // Each view binds to its own item rather than to the stack's binding context.
                    view.BindingContext = item;
                    Children.Add(view);
                }
            }
        }
    }

    /// <summary>A layout that places its children in a row (or column) and wraps them to the next one when full.</summary>
    public class WrapLayout : FlexLayout
    {
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(GUI.Controls.Orientation), typeof(WrapLayout), GUI.Controls.Orientation.Horizontal, propertyChanged: (b, o, n) => ((WrapLayout)b).Direction = (GUI.Controls.Orientation)n == GUI.Controls.Orientation.Horizontal ? FlexDirection.Row : FlexDirection.Column);
        public static readonly BindableProperty ColumnSpacingProperty = BindableProperty.Create(nameof(ColumnSpacing), typeof(double), typeof(WrapLayout), 0d);

        public WrapLayout()
        {
            Wrap = FlexWrap.Wrap;
        }

        public GUI.Controls.Orientation Orientation { get => (GUI.Controls.Orientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public double ColumnSpacing { get => (double)GetValue(ColumnSpacingProperty); set => SetValue(ColumnSpacingProperty, value); }

        protected override void OnAdded(View view)
        {
            base.OnAdded(view);
            // Only the right edge gets ColumnSpacing, and its value is read when the child is
            // added, so a later change to ColumnSpacing leaves existing children as they were.
            view.Margin = new Thickness(0, 0, ColumnSpacing, 0);
        }
    }
}
