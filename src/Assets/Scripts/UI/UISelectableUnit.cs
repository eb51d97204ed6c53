/*
 * Draws one slot of the partner picker in one of three looks chosen by SetState: normal with name
 * and stars, selected with level text and a white frame, or locked with a price and a dark frame.
 * Init binds the UnitData and slot index and loads the portrait. After that, Select and UnSelect
 * switch between the looks, scale the slot with DOTween and show or hide the lock icon according
 * to IsLocked. UIContacts reads Data to decide which buttons to show and what to buy.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using CodeStage.AntiCheat.ObscuredTypes;

namespace Game
{
    public class UISelectableUnit : MonoBehaviour
    {
        public Image Frame;

        public Image Bkg;
        public RawImage Icon;
        public UIShineBright Shine;
        public TextMeshProUGUI TNameNormal;
        public UIStars Stars;
        public TextMeshProUGUI TNameSelect;
        public TextMeshProUGUI TPrize;
        public GameObject PrizeObj;
        public Image Lock;

        // don't need to root this, cuz the unit data exist         
        protected UnitData _unit;

        protected int _index;

        public int Index { get { return _index; } }
        public UnitData Data { get { return _unit; } }

        /// <summary>
        /// State 0 is normal, 1 is selected, and any other value shows the price. Each branch sets
        /// the name texts, stars, price and frame, so nothing from the previous state stays
        /// visible.
        /// </summary>
        private void SetState(int state)
        {
            // normal state
            if(state == 0)
            {
                TNameNormal.gameObject.SetActive(true);
                Stars.gameObject.SetActive(true);
                TNameSelect.gameObject.SetActive(false);
                TPrize.gameObject.SetActive(false);
                PrizeObj.gameObject.SetActive(false);

                Frame.gameObject.SetActive(false);

                // The name key is built from the lowercased PrefId. For example, PrefId Knight
                // looks up ui_name_knight.
                TNameNormal.text = LOCTABLE.GetString("ui_name_" + _unit.PrefId.ToLower());

                Stars.Refresh(_unit);
            }
            // select state
            else if(state == 1)
            {
                TNameNormal.gameObject.SetActive(false);
                Stars.gameObject.SetActive(false);
                TNameSelect.gameObject.SetActive(true);
                TPrize.gameObject.SetActive(false);
                PrizeObj.gameObject.SetActive(false);

                Frame.gameObject.SetActive(true);
                Frame.color = Color.white;

                TNameSelect.text = "Lv. " + _unit.Level.ToString();
            }
            else
            {
                TNameNormal.gameObject.SetActive(false);
                Stars.gameObject.SetActive(false);
                TNameSelect.gameObject.SetActive(false);
                TPrize.gameObject.SetActive(true);
                PrizeObj.gameObject.SetActive(true);

                Frame.gameObject.SetActive(true);
                Frame.color = new Color(0.08627451f, 0.08627451f, 0.08627451f, 1);

                TPrize.text = GameDef.GetCharacterPrize(Data.PrefId).ToString();
            }


            

        }

        public void Init(UnitData unit, int index)
        {
            _unit = unit;
            _index = index;

            transform.localScale = Vector3.one;

            // The portrait is loaded from Resources under Portraits by PrefId. The as cast yields
            // null if the asset is not a Texture.
            Icon.texture = Resources.Load("Portraits/" + unit.PrefId) as Texture;

            // check this data whether is shown
            if (_unit.IsLocked)
            {
                Lock.gameObject.SetActive(true);
            }
            else
            {
                Lock.gameObject.SetActive(false);
            }

            Stars.Refresh(_unit);
            SetState(0);
        }

        public void Activate()
        {            
            UnSelect();
        }

        public void Select()
        {
            // Moving the slot to the last sibling draws the enlarged slot above its neighbours.
            transform.SetAsLastSibling();

            // Any tween already running on this transform is stopped before the 1.2x scale starts,
            // so tweens do not stack.
            DOTween.Kill(transform);
            transform.DOScale(1.2f, 0.3f).SetEase(Ease.OutBack);

            Lock.gameObject.SetActive(false);

            // A locked unit gets the price look, and its scale tween is cancelled at once so it
            // stays at normal size.
            if (_unit.IsLocked)
            {
                SetState(2);
                DOTween.Kill(transform);
                transform.localScale = Vector3.one;
            }
            else
            {
                SetState(1);
            }
            Shine.DoBright();
        }

        public void UnSelect()
        {
            // Stopping the tween and resetting the scale undoes Select's enlargement immediately.
            DOTween.Kill(transform);
            transform.localScale = Vector3.one;

            // The slot returns to the normal look, and the lock icon that Select hid is shown
            // again for locked units.
            SetState(0);


            // check this data whether is shown
            if (_unit.IsLocked)
            {
                Lock.gameObject.SetActive(true);
            }
            else
            {
                Lock.gameObject.SetActive(false);
            }

        }
    }
}
