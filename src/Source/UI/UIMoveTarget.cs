/*
 * Waits for a player to reach this marker. After Activate, each Update measures the horizontal
 * distance to the player. Once it is within 5 units (squared distance under 25), the callback is
 * invoked and the object hides itself, so the callback runs once per activation.
 */
using System;
using UnityEngine;

namespace Game
{
	public class UIMoveTarget : MonoBehaviour
	{
        private Action _callback;
        private UnitController _player;

		public void Activate(UnitController player, Action callback)
		{
            gameObject.SetActive(true);

            _callback = callback;
            _player = player;
        }

        private void Update()
        {

            // Zeroing Y makes height differences count for nothing.
            Vector3 diff = _player.transform.position - transform.position;
            diff.y = 0;
            var dist = diff.sqrMagnitude;
            if (dist < 25f)
            {
                _callback();
                gameObject.SetActive(false);
            }
        }
    }
}
