/*
 * Caches one platform configuration object per platform type for a single element. The object is
 * created on first request through the library's Configuration factory, and later calls return the
 * same instance.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Internals;


namespace GUI.Elements
{
    // Need fix for 3.1.1
    // https://github.com/xamarin/Xamarin.Forms/issues/9600
    //      https://github.com/xamarin/Xamarin.Forms/blob/master/Xamarin.Forms.Core/PlatformConfigurationRegistry.cs
    //          https://github.com/xamarin/Xamarin.Forms/pull/9856/files#diff-53dd83cf91b02c4e38b0be8a4c834a3b

    internal class PlatformConfigurationRegistry<TElement> : IElementConfiguration<TElement> where TElement : Element
    {
        readonly TElement _element;
        /// <summary>
        /// Keyed by the platform type T; each value is the configuration created for that platform.
        /// </summary>
        readonly Dictionary<Type, object> _platformSpecifics = new Dictionary<Type, object>();

        internal PlatformConfigurationRegistry(TElement element)
        {
            _element = element;
        }

        public IPlatformElementConfiguration<T, TElement> On<T>() where T : IConfigPlatform
        {
            // A cache hit returns the stored instance, so settings made through it persist across
            // calls.
            if (_platformSpecifics.ContainsKey(typeof(T)))
                return (IPlatformElementConfiguration<T, TElement>)_platformSpecifics[typeof(T)];

            var platformSpecific = Configuration<T, TElement>.Create(_element);
            _platformSpecifics.Add(typeof(T), platformSpecific);

            return platformSpecific;
        }
    }
}
