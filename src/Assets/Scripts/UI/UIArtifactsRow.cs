/*
 * Displays one owned artifact as a grid row and upgrades it. Activate binds the item and its
 * owning panel, fills name, level and localized stat text, switches frame colour, currency icon
 * and bonus text for rare items, loads the icon, then calls RefreshButton. OnUpgrade uses
 * RefreshButton as its gate, then spends, raises the level, saves, and asks the panel to recheck
 * every row's button.
 */
using UnityEngine;
using TMPro;
using System;

namespace Game
{
	public class UIArtifactsRow : MonoBehaviour
	{
	    public TextMeshProUGUI Name;
	    public TextMeshProUGUI Basic;
	    public TextMeshProUGUI Bonus;
	    public TextMeshProUGUI Level;
	    public UnityEngine.UI.RawImage Icon;

	    public Color ColoreRare;
	    public Color ColorNormal;

	    public UnityEngine.UI.Image Frame;

	    public UnityEngine.UI.Image GemImage;
	    public UnityEngine.UI.Image ExpImage;

	    public GameObject Rare;

	    public TextMeshProUGUI UpgradePrize;

        public UICommonButton UpgradeButton;

        protected UIArtifactsPanel _owner;

        protected ItemData _item;

        public ItemData Data { get { return _item; } }

        /// <summary>
        /// Returns true only when the item is below max level and the player holds enough of its
        /// currency (gems for Rare, Exp otherwise) for the price of Level + 1. The button is first
        /// set normal, then relocked on a shortfall.
        /// </summary>
        public bool RefreshButton()
	    {
            // At max level there is no next price, so the label shows a dash.
            if (_item.Level >= SkillDataPref.MAX_LEVEL)
	        {
                UpgradeButton.SetLocked(LOCTABLE.GetString("ui_max_level"));
                UpgradePrize.text = "-";
                return false;
	        }

            UpgradeButton.SetNoraml(LOCTABLE.GetString("ui_upgrade"));

            if (_item.DataPref.Type == ItemDataPref.EType.Rare)
            {
                if (GameManager.Instance.PlayerData.Gems < _item.DataPref.GetUpdatePrize(_item.Level + 1))
                {
                    UpgradeButton.SetLocked(LOCTABLE.GetString("ui_upgrade"));
                    return false;
                }
            }
            else
            {
                if (GameManager.Instance.PlayerData.Exp < _item.DataPref.GetUpdatePrize(_item.Level + 1))
                {
                    UpgradeButton.SetLocked(LOCTABLE.GetString("ui_upgrade"));
                    return false;
                }
            }

            return true;
	    }

		public void Activate(ItemData data,UIArtifactsPanel owner)
		{
            _item = data;
		    _owner = owner;

		    Name.text = LOCTABLE.GetString(_item.DataPref.name.ToLower() + "_name");

            Level.text = _item.Level.ToString() + "/" + SkillDataPref.MAX_LEVEL;

		    string desc = LOCTABLE.GetString(_item.DataPref.name.ToLower() + "_basic");

            LOCText lt = Basic.gameObject.GetComponent<LOCText>();
            lt.LOCValue = desc;
		    lt.Replace(_item,_item.Level);

		    // Normal-item defaults are set first and overridden for rare items, so every toggled
		    // element ends in a known state.
		    Frame.color = ColorNormal;

            Bonus.gameObject.SetActive(false);
            GemImage.gameObject.SetActive(false);
            ExpImage.gameObject.SetActive(true);

            Rare.SetActive(false);
            // Shows the cost of the next level; at max level this still calls GetUpdatePrize(Level
            // + 1), and the RefreshButton call at the end replaces the label with a dash.
            UpgradePrize.text = _item.DataPref.GetUpdatePrize(_item.Level+1).ToString();
            if (_item.DataPref.Type == ItemDataPref.EType.Rare)
            {
                GemImage.gameObject.SetActive(true);
                ExpImage.gameObject.SetActive(false);

                Rare.SetActive(true);
                Frame.color = ColoreRare;

                Bonus.gameObject.SetActive(true);
                desc = LOCTABLE.GetString(_item.DataPref.name.ToLower() + "_bonus");

                lt = Bonus.gameObject.GetComponent<LOCText>();
                lt.LOCValue = desc;
                lt.Replace(_item, _item.Level);
            }


            // Loads the icon by the item's pref name under Resources/UI/Items; a missing asset is
            // logged and the current texture is left unchanged.
            UnityEngine.Object obj = Resources.Load("UI/Items/" + _item.DataPref.name);
            if (obj == null)
            {
                Debug.LogError("item icon doesn't exit:" + _item.DataPref.name);
            }
            else
            {
                Icon.texture = obj as Texture;
            }

            RefreshButton();
        }

        public void OnUpgrade()
        {
            // RefreshButton rejects max level and insufficient funds, updating the button as it
            // does so.
            if (RefreshButton() == false)
                return;

            if (_item.DataPref.Type == ItemDataPref.EType.Normal)
            {
                // The price is read before the level increment, so it is the cost of reaching
                // Level + 1.
                GameManager.Instance.PlayerData.Exp -= _item.DataPref.GetUpdatePrize(_item.Level + 1);
            }
            else
            {
                GameManager.Instance.PlayerData.Gems -= _item.DataPref.GetUpdatePrize(_item.Level + 1);
                GameManager.Instance.PlayerData.Save("Gems");
            }
            ++_item.Level;


            // After the increment, the label shows the next step's price, or a dash once max level
            // is reached.
            if (_item.Level < SkillDataPref.MAX_LEVEL)
            {
                UpgradePrize.text = _item.DataPref.GetUpdatePrize(_item.Level + 1).ToString();
            }
            else
            {
                UpgradePrize.text = "-";
            }

            GameManager.Instance.PlayerData.SaveCurrentPlayer();

            Level.text = _item.Level + "/" + SkillDataPref.MAX_LEVEL;

            if (_item.Level >= SkillDataPref.MAX_LEVEL)
            {
                UpgradeButton.SetLocked(LOCTABLE.GetString("ui_max_level"));
            }

            RefreshDesc();

            MenuUIManager.Instance.RefreshGemGold();

            // Spending changed the balance, so every row's affordability, this one's included, is
            // checked again.
            _owner.RefreshItemButtons();

            SoundManager.Play("audio_ui_buy|Menu");
        }

        /// <summary>
        /// Rebuilds the basic text, and the bonus text for rare items, so their placeholders
        /// reflect the new level.
        /// </summary>
        private void RefreshDesc()
        {
            string desc = LOCTABLE.GetString(_item.DataPref.name.ToLower() + "_basic");

            LOCText lt = Basic.gameObject.GetComponent<LOCText>();
            lt.LOCValue = desc;
            lt.Replace(_item, _item.Level);

            if (_item.DataPref.Type == ItemDataPref.EType.Rare)
            {
                desc = LOCTABLE.GetString(_item.DataPref.name.ToLower() + "_bonus");

                lt = Bonus.gameObject.GetComponent<LOCText>();
                lt.LOCValue = desc;
                lt.Replace(_item,_item.Level);
            }
        }


    }
}
