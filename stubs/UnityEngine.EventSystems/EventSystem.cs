// Stand-in for UnityEngine.EventSystems.EventSystem (Unity UI): EventSystem.current (made on first use, kept across
// scene loads) and its selected object, which Button.Click sets while onClick runs. The pointer is never over the UI.
namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        private static EventSystem s_Current;

        public static EventSystem current
        {
            get
            {
                if (s_Current == null)
                {
                    var go = new GameObject("EventSystem");
                    DontDestroyOnLoad(go);
                    s_Current = go.AddComponent<EventSystem>();
                }
                return s_Current;
            }
        }

        public GameObject currentSelectedGameObject { get; set; }

        public bool IsPointerOverGameObject()
        {
            return false;
        }

        public bool IsPointerOverGameObject(int pointerId)
        {
            return false;
        }
    }
}
