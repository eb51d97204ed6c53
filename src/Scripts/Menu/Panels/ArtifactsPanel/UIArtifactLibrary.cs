/*
 * Shows a fixed catalogue of twelve items, marking which ones the player owns, and opens a library
 * detail view for the slot that was clicked. Activate hands each slot its ID and whether it is
 * owned. OnClicked rebuilds an ItemData from the chosen slot's ID and level.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
namespace Game
{
	public class UIArtifactLibrary : MonoBehaviour
	{
		public GridLayoutGroup Grid;
		public UIArtifactLibraryItem[] Items;
		public UIArtifactsLibraryDetail Detail;

		public void Activate()
		{
			gameObject.SetActive(true);
			// Items must hold at least twelve slots; index 0 becomes "Item1" and index 11 becomes
			// "Item12".
			for(int i = 0; i < 12; i++)
			{
				string id = "Item" + (i+1).ToString();
				bool owned = GameManager.Instance.PlayerData.Player.ItemMgr.HasItem(id);
				Items[i].Activate(id, owned);
			}

			SoundManager.Play("audio_ui_click|Common");
		}

		public void OnClose()
		{
			gameObject.SetActive(false);
			SoundManager.Play("audio_ui_close|Common");
		}

		public void OnClicked()
		{
			GameObject obj = EventSystem.current.currentSelectedGameObject;
			// The selected object must be a button whose parent carries the slot component.
			UIArtifactLibraryItem item = obj.transform.parent.GetComponent<UIArtifactLibraryItem>();
			ItemData data = new ItemData();
			data.PrefId = item.ID;
			data.Level = item.Level;
            Detail.Activate(data);
		}
	}
}
