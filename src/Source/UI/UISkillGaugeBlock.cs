/*
 * Draws one block of the skill gauge. Consume sets the inner fill. At a near-zero fill it switches
 * both images to their empty colours; otherwise it flashes the inner image white and plays an
 * expanding, fading ring on OutterSpread. Bright plays the same flash and ring on a full block.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Game
{
	public class UISkillGaugeBlock : MonoBehaviour
	{
        public Image Inner;
        public Image Outter;
        public Image OutterSpread;

        public Color CNormal;
        public Color CEmpty;
        public Color ONormal;
        public Color OEmpty;

        protected int _index;
        public void Init(int index)
        {
            _index = index;
            Inner.color = CNormal;
            Outter.color = ONormal;
            OutterSpread.gameObject.SetActive(false);
        }

        public void Consume(float p)
        {
            Inner.fillAmount = p;
            if (p < 0.001f)
            {
                // Killing the running flash stops its OnComplete from tinting the block back to
                // CNormal after the empty colour is set.
                Inner.DOKill();
                Inner.color = CEmpty;
                Outter.color = OEmpty;
            }
            else
            {
                Inner.DOColor(Color.white, 0.2f).OnComplete(()=>{
                    Inner.DOColor(CNormal, 0.1f);
                });

                Outter.color = ONormal;
                OutterSpread.gameObject.SetActive(true);
                // The ring restarts at half scale and grows to 2x over 0.3 s while fading out over
                // 0.4 s. It stays active afterwards, only transparent.
                OutterSpread.rectTransform.localScale = Vector3.one / 2;
                OutterSpread.color = Color.white;
                OutterSpread.rectTransform.DOScale(2, 0.3f);
                OutterSpread.DOFade(0, 0.4f);
            }
        }
        public void Bright()
        {
            Inner.fillAmount = 1f;
            // Stops any earlier flash before starting a new one, so two colour tweens don't run on
            // Inner at once.
            Inner.DOKill();

            Inner.DOColor(Color.white, 0.2f).OnComplete(()=>{
                Inner.DOColor(CNormal, 0.1f);
            });

            Outter.color = ONormal;
            OutterSpread.gameObject.SetActive(true);
            OutterSpread.rectTransform.localScale = Vector3.one / 2;
            OutterSpread.color = Color.white;
            OutterSpread.rectTransform.DOScale(2, 0.3f);
            OutterSpread.DOFade(0, 0.4f);
        }
    }
}
