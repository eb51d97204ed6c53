using UnityEngine;

namespace Game
{
	/// <summary>
	/// a sword that can carry lightning: Lightning glows on it for all of BuffLightningSword,
	/// Shine flashes it once when a lightning skill strikes.
	/// </summary>
	public class LightningWeapon : MonoBehaviour
	{
		public GameObject Lightning;
		public GameObject Shine;
		public float ShineTime = 0.3f;

		protected float _shineTime;

		public void Activate ()
		{
			Lightning.SetActive (true);
		}

		public void DeActivate ()
		{
			Lightning.SetActive (false);
		}

		public void ShineEnter ()
		{
			_shineTime = ShineTime;
			Shine.SetActive (true);
		}

		void Update ()
		{
			if (_shineTime > 0f) {
				_shineTime -= Time.deltaTime;
				if (_shineTime <= 0f) {
					Shine.SetActive (false);
				}
			}
		}
	}
}
