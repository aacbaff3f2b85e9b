// Stands in for plug-ins the game imports with `using` but never calls: MasterAudio (DarkTonic.MasterAudio),
// the Facebook SDK (Facebook.Unity), BestHTTP, SimpleJSON, Boomlagoon.JSON, Anti-Cheat Toolkit
// (CodeStage.AntiCheat.Storage), BigIntClass, Mi, Heart, Anjin and the billing plug-in's Stores.
// A namespace exists only through a type in it, so each holds one empty marker class.
namespace DarkTonic.MasterAudio { public static class MasterAudioStandIn { } }
namespace Facebook.Unity { public static class FacebookStandIn { } }
namespace BestHTTP { public static class BestHTTPStandIn { } }
namespace SimpleJSON { public static class SimpleJSONStandIn { } }
namespace Boomlagoon.JSON { public static class BoomlagoonJSONStandIn { } }
namespace CodeStage.AntiCheat.Storage { public static class AntiCheatStorageStandIn { } }
namespace BigIntClass { public static class BigIntClassStandIn { } }
namespace Mi { public static class MiStandIn { } }
namespace Heart { public static class HeartStandIn { } }
namespace Anjin { public static class AnjinStandIn { } }
namespace Stores { public static class StoresStandIn { } }
namespace Firebase.Messaging { public static class FirebaseMessagingStandIn { } }
