// Stand-in for UnityEngine.UI Selectable, Button, Toggle (Unity UI): onClick / onValueChanged with real listeners;
// Button.Click() and Toggle.Click() are the host's press. Nothing in the game makes a control non-interactable.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
        public bool IsInteractable()
        {
            return true;
        }

        // Runs a press with EventSystem.current.currentSelectedGameObject set to this object, then restores it.
        // Returns false (and does nothing) when the control is inactive.
        protected bool Press(System.Action action)
        {
            if (!isActiveAndEnabled) return false;
            var es = EventSystem.current;
            var previous = es.currentSelectedGameObject;
            es.currentSelectedGameObject = gameObject;
            try
            {
                action();
            }
            finally
            {
                es.currentSelectedGameObject = previous;
            }
            return true;
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public bool Click()
        {
            return Press(() => onClick.Invoke());
        }
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        [SerializeField] private bool m_IsOn;
        public ToggleEvent onValueChanged = new ToggleEvent();

        // Setting a different value raises onValueChanged(value).
        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }

        public bool Click()
        {
            return Press(() => isOn = !isOn);
        }
    }
}
