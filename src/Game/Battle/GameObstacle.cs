using UnityEngine;

namespace Game
{
    /// <summary>
    /// the walls around a battle field: a box of Size centred on the object. they are put up where the
    /// object stands when it is enabled and taken down when it is disabled.
    /// </summary>
    public class GameObstacle : MonoBehaviour
    {
        public Vector3 Size = new Vector3(120f, 40f, 80f);

        protected Bounds _worldBound;
        protected bool _built;

        public Bounds WorldBound
        {
            get
            {
                if (!_built)
                {
                    Build();
                }
                return _worldBound;
            }
        }

        // whether pos is inside the walls, whatever its height
        public bool IsInBound(Vector3 pos)
        {
            Bounds bound = WorldBound;
            // Height is flattened onto the box's centre, so only x and z decide: a unit high above
            // the walls still counts as inside.
            pos.y = bound.center.y;
            return bound.Contains(pos);
        }

        void OnEnable()
        {
            Build();
        }

        // the walls stop the battle's units: one that has moved out is put back inside
        void LateUpdate()
        {
            if (GameManager.BattleMgr == null)
            {
                return;
            }
            Bounds b = WorldBound;
            foreach (UnitController u in GameManager.BattleMgr.AllUnits)
            {
                Vector3 pos = u.transform.position;
                // Only x and z are clamped and y is kept, so the walls never lift or drop a unit.
                float x = Mathf.Clamp(pos.x, b.min.x, b.max.x), z = Mathf.Clamp(pos.z, b.min.z, b.max.z);
                if (x != pos.x || z != pos.z)
                {
                    u.transform.position = new Vector3(x, pos.y, z);
                }
            }
        }

        public void OnDisable()
        {
            // Marks the box stale so the next WorldBound read rebuilds it from where the object
            // then stands.
            _built = false;
        }

        void Build()
        {
            // Size is scaled by the world scale: Size (120,40,80) at scale 0.5 gives a 60 x 20 x
            // 40 box.
            _worldBound = new Bounds(transform.position, Vector3.Scale(Size, transform.lossyScale));
            _built = true;
        }
    }
}
