/*
 * Gives each MonoBehaviour type T one lazily resolved instance. It first searches the scene for an
 * existing T and creates a new GameObject named "_" plus the type name only when none is found.
 */
using UnityEngine;

namespace PP
{
    public class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
    {
        protected static T _instance;

        public static T Instance
        {
            get
            {
                InitInstance();
                return _instance;
            }
        }

        public static void InitInstance()
        {
            // Unity's overloaded equality treats a destroyed component as null, so a destroyed
            // instance is looked up or spawned again on next access.
            if (_instance == null)
            {
                _instance = (T)FindObjectOfType(typeof(T));
                if (_instance == null)
                {
                    Spawn();
                }
            }
        }

        protected static void Spawn()
        {
            GameObject go = new GameObject("_" + typeof(T).Name);
            _instance = go.AddComponent<T>();
        }
    }
}
