/*
 * Shows a skill gauge as at most MAXSLOT (three) blocks. Init creates one block per gauge up to
 * that cap. ConsumeGauge maps the gauge left after a spend onto a block index and a partial fill.
 * RefreshGauge brightens every block.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Game
{
	public class UISkillGaugeBar : MonoBehaviour
    {
        public List<UISkillGaugeBlock> Blocks = new List<UISkillGaugeBlock>();
        public UISkillGaugeBlock Prefab;
        public HorizontalLayoutGroup Group;

        protected int _maxGauge = 0;
        private const int MAXSLOT = 3;

        public void Init(int maxGauges)
        {
            _maxGauge = maxGauges;
            // For example, maxGauges 5 gives 3 blocks and maxGauges 2 gives 2.
            var blockCount = _maxGauge >= MAXSLOT ? MAXSLOT : _maxGauge;

            Blocks.Clear();
            for (int i = 0; i < blockCount; ++i)
            {
                GameObject blockRef = GameObject.Instantiate(Prefab.gameObject, Vector3.zero, Quaternion.identity);
                blockRef.transform.parent = transform;
                blockRef.gameObject.SetActive(true);
                blockRef.transform.localScale = Vector3.one;
                blockRef.transform.localPosition = Vector3.zero;

                UISkillGaugeBlock comp = blockRef.gameObject.GetComponent<UISkillGaugeBlock>();
                Blocks.Add(comp);
                comp.Init(i);
            }
            Prefab.gameObject.SetActive(false);

            Group.SetLayoutHorizontal();
        }

        public void ConsumeGauge(int curGauge)
        {
            // With maxGauge 6 and curGauge 4: p=0.5, value=1.5, a=1, b=0.5, so Blocks[1] is half
            // filled. With curGauge 3, value is 1.0 and b is 0, so Blocks[1] empties and Blocks[0]
            // is brightened. With curGauge 0, value is -0.5 and a is -1, which is logged and
            // ignored.
            var p = (curGauge - 1) / (float)_maxGauge;
            var blockCount = _maxGauge >= MAXSLOT ? MAXSLOT : _maxGauge;
            var value = blockCount * p;
            var a = Mathf.FloorToInt(value);
            if (a < 0)
            {
                Debug.LogError("something wrong");
                return;
            }
            var b = (value - Mathf.Floor(value));

            Blocks[a].Consume(b);

            var a2 = a - 1;
            if(a2 >= 0 && b < 0.001f)
            {
                Blocks[a2].Bright();
            }
        }

        public void RefreshGauge(int curGauge)
        {
            // curGauge is ignored; every block is refilled.
            for (int i = 0; i < Blocks.Count; ++i)
                Blocks[i].Bright();
        }
    }
}
