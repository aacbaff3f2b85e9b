// Stands in for SmartBeat (crash reporting; namespace and class share the name): extra data is dropped.
namespace SmartBeat
{
    public static class SmartBeat
    {
        public static void addExtraData(string key, string value) { }
    }
}
