// Stands in for UnityEngine.SocialPlatforms (Game Center / Google Play social API). The game only imports the
// namespace, so it holds one empty marker class.
namespace UnityEngine.SocialPlatforms { public static class SocialPlatformsStandIn { } }
