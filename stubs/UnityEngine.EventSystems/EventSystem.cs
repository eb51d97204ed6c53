// Stand-in for UnityEngine.EventSystems (Unity UI): UIBehaviour and EventSystem (current, selected object, pointer-over-UI flag).
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }

    // EventSystem.current is the enabled EventSystem of the scene, or one made on first use (kept across scene loads).
    // The host sets currentSelectedGameObject (Button.Click does it while onClick runs) and pointerOverGameObject.
    public class EventSystem : UIBehaviour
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
            set { s_Current = value; }
        }

        public GameObject currentSelectedGameObject { get; set; }

        // True while the host says the pointer (mouse / any touch) is over a UI element.
        public bool pointerOverGameObject;

        public void SetSelectedGameObject(GameObject selected)
        {
            currentSelectedGameObject = selected;
        }

        public bool IsPointerOverGameObject()
        {
            return pointerOverGameObject;
        }

        public bool IsPointerOverGameObject(int pointerId)
        {
            return pointerOverGameObject;
        }

        private void OnEnable()
        {
            if (s_Current == null) s_Current = this;
        }

        private void OnDisable()
        {
            if (ReferenceEquals(s_Current, this)) s_Current = null;
        }
    }
}
