/*
 * Fills and shows the artifact detail popup for one item. The icon loads from Resources under
 * "UI/Items/" plus the item pref name, and the texts come from localization keys built from the
 * lowercased name with "_name", "_basic" and "_bonus". Basic and Bonus pass 0 to LOCText.Replace,
 * while the Max fields reuse the same templates and pass 30. Normal-type items log an error and
 * leave the panel hidden.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

using CodeStage.AntiCheat.ObscuredTypes;

namespace Game
{
	public class UIArtifactsLibraryDetail : MonoBehaviour
	{
		public TextMeshProUGUI Name;
		public TextMeshProUGUI Basic;
		public TextMeshProUGUI Bonus;
		public TextMeshProUGUI BasicMax;
		public TextMeshProUGUI BonusMax;
		public RawImage Image;

		public void Activate(ItemData data)
		{
			if(data.DataPref.Type == ItemDataPref.EType.Normal)
			{
				Debug.LogError("normal item library is not yet supported! please check!");
				return;
			}

			gameObject.SetActive(true);
			UnityEngine.Object res = Resources.Load("UI/Items/" + data.DataPref.name);
			// A missing icon is logged but the texts are still filled, and the previous texture
			// stays in place.
			if (res == null)
			{
				Debug.LogError("item icon doesn't exit:" + data.DataPref.name);
			}
			else
			{
				Image.texture = res as Texture;
			}

			Name.text = LOCTABLE.GetString(data.DataPref.name.ToLower() + "_name");
			string value = LOCTABLE.GetString(data.DataPref.name.ToLower()  + "_basic");
			LOCText textComp = Basic.gameObject.GetComponent<LOCText>();
			textComp.LOCValue = value;
			textComp.Replace(data, 0);

			value = LOCTABLE.GetString(data.DataPref.name.ToLower()  + "_bonus");
			textComp = Bonus.gameObject.GetComponent<LOCText>();
			textComp.LOCValue = value;
			textComp.Replace(data, 0);

			value = LOCTABLE.GetString(data.DataPref.name.ToLower()  + "_basic");
			textComp = BasicMax.gameObject.GetComponent<LOCText>();
			textComp.LOCValue = value;
			textComp.Replace(data, 30);

			value = LOCTABLE.GetString(data.DataPref.name.ToLower()  + "_bonus");
			textComp = BonusMax.gameObject.GetComponent<LOCText>();
			textComp.LOCValue = value;
			textComp.Replace(data, 30);

			SoundManager.Play("audio_ui_click|Common");
		}

		public void OnClose()
		{
			gameObject.SetActive(false);
			SoundManager.Play("audio_ui_close|Common");
		}
	}
}
