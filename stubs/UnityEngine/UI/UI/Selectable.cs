// Stand-in for UnityEngine.UI.Selectable, SpriteState and Navigation (Unity UI): the base of what the player can use; interactable only
// when it and every canvas group above it allow it.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct SpriteState
    {
        [SerializeField]
        private Sprite m_HighlightedSprite;

        [SerializeField]
        private Sprite m_PressedSprite;

        public Sprite highlightedSprite { get { return m_HighlightedSprite; } set { m_HighlightedSprite = value; } }

        public Sprite pressedSprite { get { return m_PressedSprite; } set { m_PressedSprite = value; } }
    }

    [Serializable]
    public struct Navigation
    {
        public enum Mode
        {
            None = 0,
            Horizontal = 1,
            Vertical = 2,
            Automatic = 3,
            Explicit = 4
        }

        [SerializeField]
        private Mode m_Mode;

        public Mode mode { get { return m_Mode; } set { m_Mode = value; } }
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public enum Transition
        {
            None = 0,
            ColorTint = 1,
            SpriteSwap = 2,
            Animation = 3
        }

        [SerializeField]
        private Navigation m_Navigation = new Navigation { mode = Navigation.Mode.Automatic };

        [SerializeField]
        private Transition m_Transition = Transition.ColorTint;

        [SerializeField]
        private SpriteState m_SpriteState;

        [SerializeField]
        private bool m_Interactable = true;

        // Not [SerializeField]: see targetGraphic.
        private Graphic m_TargetGraphic;

        private bool isPointerInside;
        private bool isPointerDown;

        public Navigation navigation
        {
            get { return m_Navigation; }
            set { m_Navigation = value; }
        }

        public Transition transition
        {
            get { return m_Transition; }
            set { m_Transition = value; }
        }

        public SpriteState spriteState
        {
            get { return m_SpriteState; }
            set { m_SpriteState = value; }
        }

        // Unity's editor sets it to the graphic on the same object (a UI button comes with its Image); without scene data the
        // stand-in does the same the first time it is asked: that graphic, else a new Image there.
        public Graphic targetGraphic
        {
            get
            {
                if (m_TargetGraphic == null)
                {
                    m_TargetGraphic = GetComponent<Graphic>();
                    if (m_TargetGraphic == null)
                        m_TargetGraphic = gameObject.AddComponent<Image>();
                }
                return m_TargetGraphic;
            }
            set { m_TargetGraphic = value; }
        }

        public Image image
        {
            get { return targetGraphic as Image; }
            set { m_TargetGraphic = value; }
        }

        /// <summary>
        /// Setting it only stores the flag here; Unity's also refreshes the transition and drops
        /// the selection when set to false.
        /// </summary>
        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        public virtual bool IsInteractable()
        {
            return m_Interactable && CanvasGroup.AllowsInteractionAt(transform);
        }

        // Held down by the pointer (and usable).
        protected bool IsPressed()
        {
            return IsActive() && IsInteractable() && isPointerDown;
        }

        protected override void OnDisable()
        {
            isPointerInside = false;
            isPointerDown = false;
            base.OnDisable();
        }

        /// <summary>
        /// Only records a left press; Unity's also makes the object the event system's selection
        /// when it is interactable and navigable, and updates its transition.
        /// </summary>
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
                isPointerDown = true;
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
                isPointerDown = false;
        }

        /// <summary>
        /// Unity's enter and exit handlers also update the color, sprite or animation transition;
        /// these only track the flag.
        /// </summary>
        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            isPointerInside = true;
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            isPointerInside = false;
        }
    }
}
