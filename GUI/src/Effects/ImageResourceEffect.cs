/*
 * Attaches a string property to any bindable object and uses its change callback to keep a routing
 * image effect on views. A non-empty value adds one effect, and an empty value leaves none. The
 * effect class carries no data, only a resolution name.
 */
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace GUI.Effects
{
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public static class ImageResourceEffect
    {
        /// <summary>
        /// Defaults to an empty string, so a view that never sets it gets no effect.
        /// </summary>
        public static readonly BindableProperty ImageResourceProperty =
            BindableProperty.CreateAttached("ImageResource", typeof(string), typeof(ImageResourceEffect), "", BindingMode.OneWay, null, OnImageResourceChanged);

        //      Sample for custom attached properties:
        //          https://github.com/xamarin/Xamarin.Forms/blob/master/Xamarin.Forms.Core/Image.cs#L82

        public static string GetImageResource(BindableObject view)
        {
           return (string)view.GetValue(ImageResourceProperty);
        }

        public static void SetImageResource(BindableObject view, string value)
        {
            view.SetValue(ImageResourceProperty, value);
        }

        static void OnImageResourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // A non-View bindable can hold the value but gets no effect, since it has no Effects
            // list.
            var view = bindable as View;
            if (view == null)
                return;

            // One ImageEffect at most: the earlier one goes, and an empty value adds none.
            foreach (var effect in view.Effects.OfType<ImageEffect>().ToList())
                view.Effects.Remove(effect);
            if (!string.IsNullOrEmpty(newValue as string))
                view.Effects.Add(new ImageEffect());
        }

        public class ImageEffect : RoutingEffect
        {
            /// <summary>
            /// Resolved at runtime against a platform effect registered under this group-and-name
            /// pair.
            /// </summary>
            public ImageEffect() : base("Xamarin.ImageEffect")
            {
            }
        }
    }
}
