// EHitDir is named both as EHitDir (namespace Game) and as SceneObjects.EHitDir (Skill50, `using SceneObjects;`):
// one type, reachable both ways through the global using below.
global using SceneObjects;

namespace SceneObjects {
    // the side a hit comes from: picks the hurt animation and turns the hit effect (GameTool.GetHitEffectDir)
    public enum EHitDir {
        Forward,
        Left,
        Right,
        Up,
        Down,
        LeftUp,
        RightUp,
        LeftDown,
        RightDown,
        AttackerForward
    }
}
