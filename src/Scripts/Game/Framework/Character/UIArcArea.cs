using UnityEngine;
using UnityEngine.UI;

namespace Game
{
    /// <summary>
    /// a unit's attack area on the ground: Arc is a radial filled circle of radius 1 lying flat,
    /// filled from the area's forward.
    /// </summary>
    public class UIArcArea : MonoBehaviour
    {
        public Image Arc;

        // angle: the whole opening, centred on owner's forward; radius in world units
        public void Show(Transform owner, float angle, float radius)
        {
            gameObject.SetActive(true);
            Arc.gameObject.SetActive(true);
            transform.position = new Vector3(owner.position.x, 0.1f, owner.position.z);
            transform.rotation = Quaternion.Euler(0f, owner.eulerAngles.y - angle * 0.5f, 0f);
            transform.localScale = new Vector3(radius, 1f, radius);
            Arc.fillAmount = angle / 360f;
        }

        // the area stays its unit's (its cache doesn't hand it out again) but draws nothing
        public void Hide()
        {
            gameObject.SetActive(true);
            Arc.gameObject.SetActive(false);
        }
    }
}
