/*
 * Slowly spins the scene skybox by writing an angle to its _RotationX property each frame, and
 * stops touching it once the skybox material differs from the one present at Start.
 */
using UnityEngine;

namespace Game
{
	/// <summary>
	/// 天空盒慢慢旋转
	/// </summary>
    public class SkyBoxRotator : MonoBehaviour
    {
		public float Speed = 20f;

		protected float _rotation;

		protected Material _oriMat;
		
		void Start()
		{
			_rotation = 0f;
			_oriMat = RenderSettings.skybox;
		}

        // Update is called once per frame
        void Update()
        {
			Material skyMat = RenderSettings.skybox;
			if (skyMat != _oriMat)
			{
				return;
			}

			_rotation += Time.deltaTime * Speed;
			// Wraps at 360: at Speed 20 the angle returns to 0 after 18 s.
			_rotation = _rotation % 360f;
			skyMat.SetFloat("_RotationX", _rotation);
        }
    }
}
