// Stand-in for the UnityEngine.Events and UnityEngine.SocialPlatforms namespaces the game imports (no members used).
namespace UnityEngine.Events
{
    public delegate void UnityAction();
}

namespace UnityEngine.SocialPlatforms
{
    public enum UserScope { Global = 0, FriendsOnly = 1 }
}
