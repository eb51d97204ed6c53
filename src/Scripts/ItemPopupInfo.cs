/*
 * Shows a popup for one item. The title is looked up from the localisation table and the icon
 * texture is loaded from Resources/UI/Items. The popup fades in with a particle burst, a shine and
 * a sound. Pressing the mouse button after the first second fades it out again.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using PP;

namespace Game
{
	public class ItemPopupInfo : MonoBehaviour {
		public Animator Animator;
		public PhantomParticle Exp;
		public UIShineBright Icon;
		public RawImage Image;
		public GameObject NoAnimObj;
		public TextMeshProUGUI Title;

		protected float _elapsedTime;

		public void Activate(string iconPath)
		{
			_elapsedTime = 0f;
			// Example: the icon path Gem_Pack gives the key gem_pack_name.
			Title.text = LOCTABLE.GetString(iconPath.ToLower() + "_name");

			gameObject.SetActive(true);
			NoAnimObj.SetActive(true);

			Object image = Resources.Load("UI/Items/" + iconPath);
			if (image == null)
			{
				Debug.LogError("item icon doesn't exit:" + iconPath);
			}
			else
			{
				Image.texture = image as Texture;
			}

			Animator.Play("InfoFadeIn", 0, 0.0f);

			Exp.Reset();
			Icon.DoBrightShine();
			SoundManager.Play("audio_ui_info|Common");
		}

		public void Deactivate()
		{
			NoAnimObj.SetActive(false);
			Animator.Play("InfoFadeOut");
		}

		void Update()
		{
			_elapsedTime += Time.deltaTime;
			// Presses in the first second are ignored, so the input that opened the popup does not
			// close it at once.
			if (_elapsedTime > 1.0f && Input.GetMouseButton(0))
			{

				Deactivate();
			}
		}
	}
}
