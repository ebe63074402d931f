/*
 * Holds a non-negative ratio where zero means Auto, plus a type converter that lets Xamarin.Forms
 * turn text such as "auto" or "1.5" into one.
 */
using System;
using Xamarin.Forms;
using System.Globalization;

namespace GUI.Layouts
{
    [TypeConverter(typeof(AspectRatioTypeConverter))]
    public struct AspectRatio
    {
        /// <summary>
        /// Negative values throw; 0, which is also what default(AspectRatio) holds, marks Auto.
        /// </summary>
        public AspectRatio(double value = 0D)
        {
            if (value < 0.0)
                throw new FormatException("AspectRatio value must be greater than 0, or set to 0 to indicate Auto");
            Value = value;
        }

        public static AspectRatio Auto => new AspectRatio(0D);

        public double Value { get; private set; }
        public bool IsAuto
        {
            get
            {
                return Value == 0.0;
            }
        }
        /// <summary>
        /// Prints Auto for 0, otherwise the number in the current culture, so 1.5 may print as
        /// "1,5" even though the converter parses only invariant text.
        /// </summary>
        public override string ToString()
        {
            if (Value != 0.0)
                return Value.ToString();
            return "Auto";
        }
    }

    public class AspectRatioTypeConverter : TypeConverter
    {
        public override bool CanConvertFrom(Type sourceType)
        {
            return sourceType == typeof(string);
        }

        public override object ConvertFromInvariantString(string str)
        {
            // Blank input yields null rather than Auto, "AUTO" matches case-insensitively, and
            // "-1" parses but then throws FormatException in the constructor.
            if (string.IsNullOrWhiteSpace(str))
                return null;
            str = str.Trim();
            if (string.Compare(str, "auto", StringComparison.OrdinalIgnoreCase) == 0)
                return AspectRatio.Auto;
            if (double.TryParse(str, NumberStyles.Number, CultureInfo.InvariantCulture, out double value))
                return new AspectRatio(value);
            throw new FormatException("AspectRatio must be Auto or numeric");
        }
    }
}
