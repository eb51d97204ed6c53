// Stand-in for plugin namespaces the game's files import without using any of their types (Kino image effects,
// DarkTonic Master Audio, Taptic plugin, PathologicalGames PoolManager, PublicInterface, Table, UnityEngine.Scripting,
// A* Pathfinding's Pathfinding.Util): each only needs to exist.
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
    public static class ScriptingNamespace
    {
    }
}

namespace Pathfinding.Util
{
    public static class PathfindingUtilNamespace
    {
    }
}
