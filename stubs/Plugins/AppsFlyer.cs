// Stands in for the AppsFlyer SDK (attribution analytics, global namespace): events are accepted and dropped.
using System.Collections.Generic;

public static class AppsFlyer
{
    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues) { }
}
