/*
 * Holds fixed RGB colors for two palettes, shop item categories and statistics, as static
 * read-only fields shared by every caller.
 */
using Xamarin.Forms;

namespace GUI.Elements
{
    public static class ColorResources
    {
        //Item categories colors
        public static readonly Color ShopItemYellow = Color.FromRgb(255, 195, 47);
        public static readonly Color ShopItemOrange = Color.FromRgb(251, 154, 0);
        public static readonly Color ShopItemRed = Color.FromRgb(238, 87, 78);
        public static readonly Color ShopItemGreen = Color.FromRgb(147, 198, 79);
        public static readonly Color ShopItemBlue = Color.FromRgb(59, 175, 224);
        public static readonly Color ShopItemPurple = Color.FromRgb(147, 74, 145);

        //Stats colors
        public static readonly Color StatsBlue = Color.FromRgb(0, 112, 194);
        public static readonly Color StatsCyan = Color.FromRgb(29, 179, 177);
        public static readonly Color StatsRed = Color.FromRgb(217, 100, 48);
        public static readonly Color StatsPurple = Color.FromRgb(157, 59, 189);
        public static readonly Color StatsYellow = Color.FromRgb(214, 178, 0);
        public static readonly Color StatsGreen = Color.FromRgb(104, 175, 35);
        /// <summary>
        /// Same RGB triple as ShopItemOrange; the two are separate fields, so changing one does not
        /// change the other.
        /// </summary>
        public static readonly Color StatsOrange = Color.FromRgb(251, 154, 0);
    }
}
