// Stand-in for plugin namespaces the game's files import without using any of their types (Kino image effects,
// DarkTonic Master Audio, Taptic plugin, PathologicalGames PoolManager, PublicInterface, Table, UnityEngine.Scripting):
// each only needs to exist. UnityEngine.Scripting also gets Unity's [Preserve] attribute.
namespace Kino
{
    public static class KinoNamespace
    {
    }
}

namespace DarkTonic
{
    public static class DarkTonicNamespace
    {
    }
}

namespace TapticPlugin
{
    public static class TapticPluginNamespace
    {
    }
}

namespace PathologicalGames
{
    public static class PathologicalGamesNamespace
    {
    }
}

namespace PublicInterface
{
    public static class PublicInterfaceNamespace
    {
    }
}

namespace Table
{
    public static class TableNamespace
    {
    }
}

namespace UnityEngine.Scripting
{
    [System.AttributeUsage(System.AttributeTargets.All, Inherited = false)]
    public class PreserveAttribute : System.Attribute
    {
    }
}
