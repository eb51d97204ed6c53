using UnityEngine;

namespace Game
{
    /// <summary>
    /// the face popping over a unit's head: one child per emote key ("Cool", "Cry", "Angry"...).
    /// </summary>
    public class PopupEmote : MonoBehaviour
    {
        public float ShowTime = 1.5f;

        protected float _elapsedTime;

        public void ShowEmote(string key)
        {
            gameObject.SetActive(true);
            _elapsedTime = 0f;
            foreach (Transform child in transform)
            {
                child.gameObject.SetActive(child.name == key);
            }
        }

        void Update()
        {
            _elapsedTime += Time.deltaTime;
            if (_elapsedTime > ShowTime)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
