/*
 * Holds the in-app store's string ids as static fields; an instance carries no state of its own.
 */
namespace GUI.Services.Purchase
{
    public class InAppStoreSymbols
    {
        public InAppStoreSymbols()
        {
        }

        public static string StockFeaturesId = "10";
        public static string StockSubscriptionId = "20";
        public static string StockPremiumId = "21";
        public static string StockConsumablesId = "30";
        public static string StockCreditsId = "32";
    }
}
