/*
 * Holds an aspect ratio as a non-negative number where zero means automatic, and lets XAML give it
 * as a string through the attached type converter.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace GUI.Controls
{
    [TypeConverter(typeof(AspectRatioTypeConverter))]
    public struct AspectRatio
    {
        public AspectRatio(double value = 0)
        {
            if (value < 0)
            {
                throw new FormatException("AspectRatio value must be greater than 0, or set to 0 to indicate Auto");
            }
            Value = value;
        }

        public static AspectRatio Auto { get => new AspectRatio(); }

        public double Value { get; private set; }
        public bool IsAuto { get => Value == 0; }

        public override string ToString()
        {
            if (Value != 0) return Value.ToString();
            else return "Auto";
        }
    }

    public class AspectRatioTypeConverter : TypeConverter
    {
        public override bool CanConvertFrom(Type sourceType)
        {
            return (sourceType == typeof(String));
        }

        /// <summary>
        /// Blank or whitespace strings give null. Otherwise the trimmed text either matches "auto"
        /// in any case or is parsed with invariant culture and NumberStyles.Number, so " 1.5 "
        /// gives 1.5 and "1,000" gives 1000. A parsed "-2" reaches the constructor, which throws
        /// FormatException, as does any text that is not numeric.
        /// </summary>
        public override object ConvertFromInvariantString(String str)
        {
            if (String.IsNullOrWhiteSpace(str))
            {
                return null;
            }

            str = str.Trim();

            if (String.Compare(str, "auto", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return AspectRatio.Auto;
            }

            double value;

            if (double.TryParse(str, NumberStyles.Number, CultureInfo.InvariantCulture, out value))
            {
                return new AspectRatio(value);
            }

            throw new FormatException("AspectRatio must be Auto or numeric");
        }
    }
}
