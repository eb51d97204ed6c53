/*
 * Marks a unit on the ground with two images whose scales follow CurveV and CurveH. Activate
 * places the marker under the unit at height 0.1, resets the timer, and colours it Party1Color
 * when the unit's tag is GameDef.Party1Tag, or Party2Color otherwise. Update keeps the marker
 * under the unit every frame and advances the curve animation for just over one second. It
 * deactivates the marker once the unit is gone or dead.
 */
using UnityEngine;

using DG.Tweening;
using UnityEngine.UI;

namespace Game
{
    public class UIIdentifier : MonoBehaviour
    {
        public Image Horizontal;
        public Image Vertical;

        public AnimationCurve CurveH;
        public AnimationCurve CurveV;

        protected float mElapsedTime = 0f;
        protected bool mActivated = false;
        protected UnitController mUnit;

        public Color Party1Color = Color.green;
        public Color Party2Color = Color.red;

        public void Activate(UnitController unit)
        {
            gameObject.SetActive(true);

            mElapsedTime = 0f;

            mActivated = true;
            mUnit = unit;

            transform.position = new Vector3(mUnit.transform.position.x, 0.1f, mUnit.transform.position.z);

            Vertical.rectTransform.localScale = CurveV.Evaluate(0f) * Vector3.one;
            Horizontal.rectTransform.localScale = CurveH.Evaluate(0f) * Vector3.one;

            if(unit.gameObject.tag == GameDef.Party1Tag)
            {
                Horizontal.color = Party1Color;
                Vertical.color = Party1Color;
            }
            else
            {
                Horizontal.color = Party2Color;
                Vertical.color = Party2Color;
            }
        }

        public void Deactivate()
        {
            gameObject.SetActive(false);

            mUnit = null;
        }

        void Update()
        {
            // Unity's overloaded null check also treats a destroyed UnitController as null, so a
            // destroyed unit hides the marker too.
            if(mUnit == null || mUnit.IsDead)
            {
                Deactivate();
                return;
            }

            transform.position = new Vector3(mUnit.transform.position.x, 0.1f, mUnit.transform.position.z);

            if (!mActivated)
            {
                return;
            }

            mElapsedTime += Time.deltaTime;

            // The curves are sampled with normalized time: 0.5 seconds for the vertical image and
            // 0.3 seconds for the horizontal. At 0.15 s, vp is 0.3 and hp is 0.5. Past those
            // durations the curves are evaluated beyond 1, and their wrap mode decides the value.
            float vp = mElapsedTime / 0.5f;
            float hp = mElapsedTime / 0.3f;

            Vertical.rectTransform.localScale = CurveV.Evaluate(vp) * Vector3.one;
            Horizontal.rectTransform.localScale = CurveH.Evaluate(hp) * Vector3.one;
            
            // After one second the scales freeze at their last values, while Update keeps the
            // marker under the unit.
            if (mElapsedTime > 1.0f)
            {
                mActivated = false;
            }
        }
    }
}
