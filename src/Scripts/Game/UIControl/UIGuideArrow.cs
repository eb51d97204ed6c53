using UnityEngine;

namespace Game
{
    /// <summary>
    /// the arrow on the ground at a unit's feet showing it the way (the direction the arrow is laid out in).
    /// </summary>
    public class UIGuideArrow : MonoBehaviour
    {
        protected UnitVisual _visual;

        public void Activate(UnitVisual visual)
        {
            _visual = visual;
            gameObject.SetActive(true);
            Follow();
        }

        public void DeActivate()
        {
            gameObject.SetActive(false);
            _visual = null;
        }

        void LateUpdate()
        {
            Follow();
        }

        void Follow()
        {
            transform.position = new Vector3(_visual.transform.position.x, 0.1f, _visual.transform.position.z);
        }
    }
}
