// Stands in for NHN Toast Analytics (Toast.Analytics.GameAnalytics): events are accepted and dropped; every
// call answers 0 (success).
namespace Toast.Analytics
{
    public static class GameAnalytics
    {
        public static int traceActivation() => 0;
        public static int traceDeactivation() => 0;
        public static int traceLevelUp(int level) => 0;
        public static int traceEvent(string eventType, string eventCode, string param1, string param2, double value, int level) => 0;
        public static int traceMoneyAcquisition(string usageCode, string type, double value, int level) => 0;
        public static int tracePurchase(string itemCode, float payment, float unitCost, string currency, int level) => 0;
    }
}
