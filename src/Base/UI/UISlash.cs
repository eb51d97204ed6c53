/*
 * Draws a slash trail between two points. The Trail image is placed at endPoint, rotated to lie
 * along the segment and sized to its length, then shrunk vertically and faded over 0.3 seconds,
 * after which the object deactivates itself.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Game
{
    public class UISlash : MonoBehaviour
    {
        public Image Trail;
        public void Activate(Vector3 startPoint, Vector3 endPoint)
        {
            this.gameObject.SetActive(true);

            var dir = endPoint - startPoint;

            Trail.transform.position = endPoint;
            // Vector3.Angle gives an unsigned 0 to 180 angle from up, so it is negated for
            // rightward slashes. For example, a slash straight to the right gives 90, negated to
            // -90, a clockwise Z rotation.
            var angle = Vector3.Angle(dir, Vector3.up);
            if (dir.x > 0)
                angle = -angle;

            Trail.transform.localRotation = Quaternion.Euler(0, 0, angle);

            var width = (endPoint - startPoint).magnitude;
            Trail.rectTransform.sizeDelta = new Vector2(5, width);
            Trail.rectTransform.localScale = new Vector3(1, 1f, 1f);
            Trail.rectTransform.DOScaleY(0, 0.3f).SetEase(Ease.OutExpo).OnComplete(()=>{
                gameObject.SetActive(false);
            });
            Trail.color = new Color(41f/255f, 255f/255f, 255f/255f, 255f/255f);
            Trail.DOFade(0,0.3f);
        }
    }
}
