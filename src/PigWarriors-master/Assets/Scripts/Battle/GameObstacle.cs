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
            pos.y = bound.center.y;
            return bound.Contains(pos);
        }

        void OnEnable()
        {
            Build();
        }

        public void OnDisable()
        {
            _built = false;
        }

        void Build()
        {
            _worldBound = new Bounds(transform.position, Vector3.Scale(Size, transform.lossyScale));
            _built = true;
        }
    }
}
