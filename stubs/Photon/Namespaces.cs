// Stands in for Photon PUN 2 (in-process, one local client): namespaces the game imports without using a type from them.
namespace Photon.Chat
{
    internal static class Namespace { }
}

namespace Photon.Pun.UtilityScripts
{
    internal static class Namespace { }
}
