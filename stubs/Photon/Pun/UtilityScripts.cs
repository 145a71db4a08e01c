// Stand-in for PUN 2's Photon.Pun.UtilityScripts: the game only imports the namespace.
namespace Photon.Pun.UtilityScripts
{
    internal static class NamespaceMarker
    {
    }
}
