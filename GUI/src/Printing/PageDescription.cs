using Newtonsoft.Json;

namespace GUI.Printing
{
    /// <summary>
    /// An information structure that describes the page that will be printed. 
    /// </summary>
    [JsonObject]
    class PageDescription
    {
        /// <summary>
        /// DPI of the display in the horizontal direction.
        /// </summary>
        [JsonProperty("dpiX")]
        public double DpiX;
        /// <summary>
        /// DPI of the display in the vertical direction.
        /// </summary>
        [JsonProperty("dpiY")]
        public double DpiY;
        /// <summary>
        /// The desirable DPI to prepare the print page.
        /// </summary>
        [JsonProperty("logicalDPI")]
        public double LogicalDPI;
        /// <summary>
        /// The print-page orientation. Either 'portrait' or 'landscape'.
        /// </summary>
        [JsonProperty("orientation")]
        public string Orientation { get; set; }
        /// <summary>
        /// The print-page width.
        /// </summary>
        [JsonProperty("width")]
        public double Width { get; set; }
        /// <summary>
        /// The print-page height.
        /// </summary>
        [JsonProperty("height")]
        public double Height { get; set; }
        /// <summary>
        /// The print-page top-margin.
        /// </summary>
        [JsonProperty("marginTop")]
        public double MarginTop { get; set; }
        /// <summary>
        /// The print-page left-margin.
        /// </summary>
        [JsonProperty("marginLeft")]
        public double MarginLeft { get; set; }
        /// <summary>
        /// The print-page right-margin.
        /// </summary>
        [JsonProperty("marginRight")]
        public double MarginRight { get; set; }
        /// <summary>
        /// The print-page bottom-margin.
        /// </summary>
        [JsonProperty("marginBottom")]
        public double MarginBottom { get; set; }
    }
}
