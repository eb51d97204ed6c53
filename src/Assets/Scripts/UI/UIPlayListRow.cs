/*
 * Fills one stage row with its index, its reward, a partner marker and the boss portrait. OnPlay
 * starts that stage, or opens partner selection first when the stage needs one.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace Game
{
    public class UIPlayListRow : MonoBehaviour
    {
        public TextMeshProUGUI TStage;
        public TextMeshProUGUI TCoins;
        public GameObject Partner;
        public RawImage Portrait;

        protected LevelData.LevelItem _data;
        protected int _index;
        /// <summary>
        /// Stops repeated taps from starting the battle load twice. Activate clears it when the row
        /// is reused.
        /// </summary>
        protected bool _inload;

        public void Activate(LevelData.LevelItem data, int index)
        {
            _inload = false;
            _data = data;
            _index = index;

            TStage.text = _index.ToString();
            TCoins.text = GameDef.GetStageExp(_index).ToString();

            Partner.SetActive(_data.NeedAid);

            string id = data.BossData.PrefId;
            Texture icon = Resources.Load("Portraits/" + id) as Texture;
            if (icon == null)
            {
                Debug.LogError("no portraits texture found!" + id);
                // If the boss has no portrait, a fixed fallback portrait is used so the row is
                // never blank.
                icon = Resources.Load("Portraits/" + "E26") as Texture;
            }

            Portrait.texture = icon;
        }

        public void OnPlay()
        {
            if (_inload)
                return;

            // ReplayLevel is set before branching, so the partner-selection path still knows which
            // stage to load.
            GameManager.Instance.ReplayLevel = _index;
            if (_data.NeedAid)
            {
                // select aid
                MenuUIManager.Instance.Contacts.Activate(UIContacts.EType.Select, _index);
            }
            else
            {
                // no aid
                _inload = true;
                GameManager.Instance.LoadBattle(_index);
            }
        }
    }
}
