/*
 * One catalogue slot that stores its item ID, loads the matching icon, records a level and toggles
 * the owned check mark.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game
{
	public class UIArtifactLibraryItem : MonoBehaviour
	{
		public RawImage Icon;
		public GameObject Check;
		public string ID;
		public int Level;

		public void Activate(string path, bool owned)
		{
			ID = path;
			UnityEngine.Object res = Resources.Load("UI/Items/" + path);
			if (res == null)
			{
				Debug.LogError("item icon doesn't exit:" + path);
			}
			else
			{
				Icon.texture = res as Texture;
			}

			// Unowned items get level 0, which the detail view then receives. Owned items copy
			// their current level from the item manager.
			if(!owned)
			{
				Level = 0;
			}
			else
			{
				Level = GameManager.Instance.PlayerData.Player.ItemMgr.GetItem(ID).Level;
			}

			Check.gameObject.SetActive(owned);
		}
	}
}
