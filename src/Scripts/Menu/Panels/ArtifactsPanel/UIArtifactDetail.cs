/*
 * Shows the details of one owned item and lets the player sell it for experience or gems. Activate
 * must run first, because it stores the item and owning panel that OnSell uses later. Activate
 * fills in the icon, name, level and current and next-level stat text through each label's
 * LOCText. It then switches to the rare layout when the item type is Rare. OnSell asks for
 * confirmation, then removes the item, credits the price, saves, refreshes the owning panel and
 * closes.
 */
using System;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

using CodeStage.AntiCheat.ObscuredTypes;

namespace Game
{
	public class UIArtifactDetail : MonoBehaviour
	{
		public TextMeshProUGUI Name;
		public TextMeshProUGUI Level;
		public TextMeshProUGUI Basic;
		public TextMeshProUGUI Bonus;
		public TextMeshProUGUI NextBasic;
		public TextMeshProUGUI NextBonus;
		public RawImage Image;
		public Color ColoreRare;
		public Color ColorNormal;
		public Image Frame;

		public TextMeshProUGUI SellInfo;
		public Image GemImage;
		public Image ExpImage;
		public TextMeshProUGUI SellPrize;
		public TextMeshProUGUI Title;

		protected ItemData _item;
		protected UIArtifactsPanel _owner;

		public void OnSell()
		{
			// The price is read once, before the dialog opens, so the prompt text and the amount
			// credited on confirm are the same number.
			int price = _item.GetSellPrize();
			string str;
			if (_item.DataPref.Type == ItemDataPref.EType.Rare)
			{
				str = LOCTABLE.GetString("ui_item_sell_gem");
				str = str.Replace("|price|", price.ToString());
			}
			else
			{
				str = LOCTABLE.GetString("ui_item_sell_exp");
				str = str.Replace("|price|", price.ToString());
			}

			// The first callback runs on confirm; the second is a no-op, so cancelling changes
			// nothing.
			CommonUIManager.Instance.AskNoLocKey(
                str,
				() =>
				{
					// The item is removed by its PrefId before the reward is added.
					GameManager.Instance.PlayerData.Player.ItemMgr.RemoveItem(_item.PrefId);

					if (_item.DataPref.Type == ItemDataPref.EType.Normal)
					{
						GameManager.Instance.PlayerData.Exp += price;
					}
					else
					{
						// Gems are saved under their own key before the full player save below.
						GameManager.Instance.PlayerData.Gems = GameManager.Instance.PlayerData.Gems + price;
						GameManager.Instance.PlayerData.Save("Gems");
					}

					MenuUIManager.Instance.RefreshGemGold();

					GameManager.Instance.PlayerData.SaveCurrentPlayer();

					// The owning panel is refreshed so the sold item and its button state update
					// before this popup closes.
					_owner.RefreshButton();
					_owner.RefreshItem();

					this.OnClose();
				},
				() => { }, true);
		}

		public void Activate(ItemData data, UIArtifactsPanel owner)
		{
			_owner = owner;
			gameObject.SetActive(true);
			// The icon is found by the item's DataPref name under UI/Items. If it is missing, an
			// error is logged and the previous texture stays.
			UnityEngine.Object res = Resources.Load("UI/Items/" + data.DataPref.name);
			if (res == null)
			{
				Debug.LogError("item icon doesn't exit:" + data.DataPref.name);
			}
			else
			{
				Image.texture = res as Texture;
			}

			_item = data;
			Name.text = LOCTABLE.GetString(_item.DataPref.name.ToLower() + "_name");
			Level.text = _item.Level.ToString();
			// Basic and NextBasic use the same text key; Replace fills its placeholders for Level
			// and Level + 1, so a level-3 item shows the level-3 and level-4 values.
			string value = LOCTABLE.GetString(_item.DataPref.name.ToLower()  + "_basic");
			LOCText textComp = Basic.gameObject.GetComponent<LOCText>();
			textComp.LOCValue = value;
			textComp.Replace(_item, _item.Level);

			value = LOCTABLE.GetString(_item.DataPref.name.ToLower()  + "_basic");
			textComp = NextBasic.gameObject.GetComponent<LOCText>();
			textComp.LOCValue = value;
			textComp.Replace(_item, _item.Level + 1);

			// The normal layout is set first because the panel is reused. Without this reset,
			// rare-only parts would stay visible after viewing a rare item.
			Bonus.gameObject.SetActive(false);
			NextBonus.gameObject.SetActive(false);
			GemImage.gameObject.SetActive(false);
			ExpImage.gameObject.SetActive(true);
			SellInfo.text = LOCTABLE.GetString("ui_sell_info_exp");

			Title.text = LOCTABLE.GetString("ui_item_normal");
			Frame.color = ColorNormal;
			SellPrize.text = _item.GetSellPrize().ToString();
			
			// Rare items override the title, frame colour and sell icon, and also show bonus text
			// for the current and next level.
			if (_item.DataPref.Type == ItemDataPref.EType.Rare)
			{
				Title.text = LOCTABLE.GetString("ui_item_rare");
				SellInfo.text = LOCTABLE.GetString("ui_sell_info_gem");
				Bonus.gameObject.SetActive(true);
				NextBonus.gameObject.SetActive(true);
				GemImage.gameObject.SetActive(true);
				ExpImage.gameObject.SetActive(false);
				Frame.color = ColoreRare;
				value = LOCTABLE.GetString(_item.DataPref.name.ToLower()  + "_bonus");
				textComp = Bonus.gameObject.GetComponent<LOCText>();
				textComp.LOCValue = value;
				textComp.Replace(_item, _item.Level);
				value = LOCTABLE.GetString(_item.DataPref.name.ToLower()  + "_bonus");
				textComp = NextBonus.gameObject.GetComponent<LOCText>();
				textComp.LOCValue = value;
				textComp.Replace(_item, _item.Level + 1);
			}

			SoundManager.Play("audio_ui_click|Common");
		}

		public void OnClose()
		{
			gameObject.SetActive(false);
			SoundManager.Play("audio_ui_close|Common");
		}
	}
}
