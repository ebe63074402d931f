/*
 * Describes an ad slot as a Xamarin.Forms view whose settings are one-way bindable properties with
 * defaults: no ad unit or application id, auto-refresh on every 60 seconds, and a 728 by 90 size.
 * Only the size properties touch layout. Their setters copy the value into the view's requested
 * width or height. The other properties just hold values for whatever reads them.
 */
using System;
using System.IO;
using Xamarin.Forms;

namespace GUI.Controls
{
	public class AdControlView : View
	{
		public static readonly BindableProperty AdUnitIdProperty =
			BindableProperty.Create("AdUnitId", typeof(string), typeof(AdControlView), null,
									BindingMode.OneWay);

		public string AdUnitId { get => (string)GetValue(AdUnitIdProperty); set => SetValue(AdUnitIdProperty, value); }

		public static readonly BindableProperty ApplicationIdProperty =
			BindableProperty.Create("ApplicationId", typeof(string), typeof(AdControlView), null,
									BindingMode.OneWay);

		public string ApplicationId { get =>(string)GetValue(ApplicationIdProperty); set => SetValue(ApplicationIdProperty, value);}

        public static readonly BindableProperty IsAutoRefreshEnabledProperty =
            BindableProperty.Create("IsAutoRefreshEnabled", typeof(bool), typeof(AdControlView), true,
                                    BindingMode.OneWay);

        public bool IsAutoRefreshEnabled { get => (bool)GetValue(IsAutoRefreshEnabledProperty); set => SetValue(IsAutoRefreshEnabledProperty, value); }

        public static readonly BindableProperty AutoRefreshIntervalInSecondsProperty =
            BindableProperty.Create("AutoRefreshIntervalInSeconds", typeof(int), typeof(AdControlView), 60,
                                    BindingMode.OneWay);

        /// <summary>
        /// Holds the number of seconds between refreshes; the value is stored as given, with no
        /// range check here.
        /// </summary>
        public int AutoRefreshIntervalInSeconds { get => (int)GetValue(AutoRefreshIntervalInSecondsProperty); set => SetValue(AutoRefreshIntervalInSecondsProperty, value); }

        public static readonly BindableProperty CountryOrRegionProperty =
			BindableProperty.Create("CountryOrRegion", typeof(string), typeof(AdControlView), null,
									BindingMode.OneWay);

		public string CountryOrRegion { get => (string)GetValue(CountryOrRegionProperty); set => SetValue(CountryOrRegionProperty, value); }

		public static readonly BindableProperty KeywordsProperty =
			BindableProperty.Create("Keywords", typeof(string), typeof(AdControlView), null,
									BindingMode.OneWay);

		public string Keywords { get =>(string)GetValue(KeywordsProperty); set => SetValue(KeywordsProperty, value);}

		public static readonly BindableProperty PostalCodeProperty =
			BindableProperty.Create("PostalCode", typeof(string), typeof(AdControlView), null,
									BindingMode.OneWay);

		public string PostalCode { get => (string)GetValue(PostalCodeProperty); set => SetValue(PostalCodeProperty, value); }

		public static readonly BindableProperty AdWidthProperty =
			BindableProperty.Create("AdWidth", typeof(int), typeof(AdControlView), 728,
									BindingMode.OneWay);

		/// <summary>
		/// Assigning through this property also sets WidthRequest, so the view's layout width
		/// follows the ad width. A value written straight to AdWidthProperty, as a binding does,
		/// skips this setter and leaves WidthRequest as it was. The 728 default is not copied to
		/// WidthRequest until the setter runs.
		/// </summary>
		public int AdWidth
		{
			get { return (int)GetValue(AdWidthProperty); }
			set
			{
				SetValue(AdWidthProperty, value);
				SetValue(VisualElement.WidthRequestProperty, value);
			}
		}

		public static readonly BindableProperty AdHeightProperty =
			BindableProperty.Create("AdHeight", typeof(int), typeof(AdControlView), 90,
									BindingMode.OneWay);

		/// <summary>
		/// Works like AdWidth but for height: the setter also sets HeightRequest, and the 90
		/// default stays only in AdHeightProperty until assigned.
		/// </summary>
		public int AdHeight
		{
			get { return (int)GetValue(AdHeightProperty); }
			set
			{
				SetValue(AdHeightProperty, value);
				SetValue(VisualElement.HeightRequestProperty, value);
			}
		}
	}
}
