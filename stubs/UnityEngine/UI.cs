// Stand-in for Unity's uGUI (UnityEngine.UI) and UnityEngine.Events: the components hold their values and raise
// their events; nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
    }

    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> m_calls = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            m_calls.Add(call);
        }

        public void Invoke()
        {
            foreach (UnityAction call in m_calls.ToArray())
                call();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> m_calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            m_calls.Add(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in m_calls.ToArray())
                call(arg0);
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = new Color(1f, 1f, 1f, 1f);
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
        private Image m_image;

        public Image image
        {
            get { return m_image ?? GetComponent<Image>(); }
            set { m_image = value; }
        }

        // Automatic navigation: the next active, interactable Selectable among its siblings.
        public Selectable FindSelectableOnDown()
        {
            Transform parent = transform.parent;
            if (parent == null)
                return null;
            // Only later siblings under the same parent are searched, in child order, whereas
            // Unity's automatic navigation chooses by on-screen position and direction.
            int iIndex = parent.m_children.IndexOf(transform);
            for (int i = iIndex + 1; i < parent.m_children.Count; i++)
            {
                Selectable next = parent.m_children[i].gameObject.GetComponent<Selectable>();
                if (next != null && next.gameObject.activeInHierarchy && next.interactable)
                    return next;
            }
            return null;
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        public ToggleEvent onValueChanged = new ToggleEvent();
        private bool m_bIsOn;
        private ToggleGroup m_group;

        public ToggleGroup group
        {
            get { return m_group; }
            set
            {
                m_group?.m_toggles.Remove(this);
                m_group = value;
                m_group?.m_toggles.Add(this);
            }
        }

        public bool isOn
        {
            get { return m_bIsOn; }
            set
            {
                // Turning a grouped toggle off always succeeds here, even when that leaves no
                // toggle on, whereas Unity's ToggleGroup with allowSwitchOff false turns the last
                // toggle back on.
                if (m_bIsOn == value)
                    return;
                m_bIsOn = value;
                if (value && m_group != null)
                    foreach (Toggle other in m_group.m_toggles.ToArray())
                        if (other != this)
                            other.isOn = false;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class ToggleGroup : MonoBehaviour
    {
        internal readonly List<Toggle> m_toggles = new List<Toggle>();

        public IEnumerable<Toggle> ActiveToggles()
        {
            return m_toggles.FindAll(t => t.isOn);
        }
    }

    public class InputField : Selectable
    {
        public string text = "";

        public void OnPointerClick(PointerEventData eventData)
        {
            EventSystem.current?.SetSelectedGameObject(gameObject, eventData);
        }
    }

    public class Slider : Selectable
    {
        public float value;
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;

            public OptionData(string sText)
            {
                text = sText;
            }
        }

        public class DropdownEvent : UnityEvent<int>
        {
        }

        public List<OptionData> options = new List<OptionData>();
        public DropdownEvent onValueChanged = new DropdownEvent();
        public string captionText = "";
        private int m_iValue;

        public int value
        {
            get { return m_iValue; }
            set
            {
                // The value is stored unclamped, even when there are no options, whereas Unity's
                // Dropdown clamps it to the option range and ignores it when the list is empty.
                if (m_iValue == value)
                    return;
                m_iValue = value;
                RefreshShownValue();
                onValueChanged.Invoke(value);
            }
        }

        public void ClearOptions()
        {
            options.Clear();
            m_iValue = 0;
        }

        public void RefreshShownValue()
        {
            captionText = m_iValue < options.Count ? options[m_iValue].text : "";
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }
    }

    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }
        public GameObject currentSelectedGameObject { get; private set; }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            currentSelectedGameObject = selected;
        }

        private void OnEnable()
        {
            current = this;
        }
    }
}
