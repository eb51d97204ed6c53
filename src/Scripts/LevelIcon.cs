/*
 * Shows a stage's level number and boss portrait on a UI icon, hides the icon for out-of-range
 * levels, and fades its four visuals together.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;


namespace Game
{
	public class LevelIcon : MonoBehaviour {

		public Image Frame;
		public Image Background;
		public RawImage Portrait;
		public TextMeshProUGUI Level;

		
		/// <summary>
		/// Keeps each element's RGB and replaces only alpha, so tints survive fading.
		/// </summary>
		public void SetAlpha(float alpha)
		{
			Frame.color = new Color(Frame.color.r, Frame.color.g, Frame.color.b, alpha);
			Background.color = new Color(Background.color.r, Background.color.g, Background.color.b, alpha);
			Portrait.color = new Color(Portrait.color.r, Portrait.color.g, Portrait.color.b, alpha);
			Level.color = new Color(Level.color.r, Level.color.g, Level.color.b, alpha);
		}
		public void Activate(int level)
		{
			gameObject.SetActive(true);
			Level.text = level.ToString();
			// Valid levels run from 0 to StageCount - 1; with 5 stages, level 5 hides the icon.
			if (level < 0 || level > GameManager.Instance.StageCount - 1)
			{
				gameObject.SetActive(false);
				return;
			}
			string bossId = GameManager.Instance.GetStage(level).BossData.PrefId;
			Texture t = Resources.Load("Portraits/" + bossId) as Texture;
			// A missing portrait logs an error and loads a fixed fallback resource instead.
			if (t == null)
			{
				Debug.LogError("no portraits texture found!" + bossId);
				t = Resources.Load("Portraits/E26") as Texture;
			}
			Portrait.texture = t;
		}
	}
}
