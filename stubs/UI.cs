// Stand-in for the Unity engine (not Unity itself): the uGUI components the scripts set up
// (Graphic, Image, Button, ScrollRect, layout components) and UnityEvent. No layout or drawing;
// a Button is clicked by invoking its onClick, as the event system would.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray()) call();
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Button : Behaviour
    {
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public class ButtonClickedEvent : UnityEvent
        {
        }
    }

    public class ScrollRect : Behaviour
    {
        public float verticalNormalizedPosition = 1f;
    }

    public class ContentSizeFitter : Behaviour
    {
        public enum FitMode
        {
            Unconstrained,
            PreferredSize
        }

        public FitMode horizontalFit;
        public FitMode verticalFit;
    }

    public class LayoutElement : Behaviour
    {
        public float minHeight = -1f;
    }

    public class HorizontalLayoutGroup : Behaviour
    {
        public RectOffset padding = new RectOffset();
        public TextAnchor childAlignment;
    }
}
