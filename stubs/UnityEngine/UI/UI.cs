// Stand-in for Unity's UnityEngine.UI: the widgets the game shows and the user touches. A click reaches
// a Button's onClick or flips a Toggle, as Unity's pointer events do.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;
        Material assigned;

        /// <summary>As in Unity, never null: the shared default UI material until one is set.</summary>
        static readonly Material defaultGraphicMaterial = new Material { name = "Default UI Material" };

        public virtual Material material { get => assigned ?? defaultGraphicMaterial; set => assigned = value; }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
        public bool IsInteractable() => interactable && isActiveAndEnabled;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // The event data is ignored, so any click on an interactable button fires onClick,
            // while Unity's Button reacts only to the left mouse button.
            if (IsInteractable()) onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool> { }

        bool on;
        ToggleGroup toggleGroup;

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        public ToggleGroup group
        {
            get => toggleGroup;
            set { toggleGroup?.toggles.Remove(this); toggleGroup = value; toggleGroup?.toggles.Add(this); }
        }

        public bool isOn
        {
            get => on;
            set
            {
                if (on == value) return;
                if (!value && group != null && !group.allowSwitchOff && group.toggles.All(t => t == this || !t.isOn)) return;
                on = value;
                if (on && group != null)
                    foreach (var other in group.toggles.Where(t => t != this && t.isOn).ToList()) other.isOn = false;
                onValueChanged.Invoke(on);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // Likewise any click flips an interactable toggle, where Unity's Toggle reacts only to
            // the left button.
            if (IsInteractable()) isOn = !isOn;
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        internal readonly List<Toggle> toggles = new List<Toggle>();
        public bool allowSwitchOff { get; set; }
        public bool AnyTogglesOn() => toggles.Any(t => t.isOn);

        public void SetAllTogglesOff()
        {
            bool old = allowSwitchOff;
            allowSwitchOff = true;
            foreach (var t in toggles.ToList()) t.isOn = false;
            allowSwitchOff = old;
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }

        float current;
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public float value
        {
            get => current;
            set
            {
                var clamped = Mathf.Clamp(value, minValue, maxValue);
                if (clamped == current) return;
                current = clamped;
                onValueChanged.Invoke(current);
            }
        }
    }

    public class InputField : Selectable
    {
        public class SubmitEvent : UnityEvent<string> { }
        public class OnChangeEvent : UnityEvent<string> { }

        string current = "";
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public int characterLimit { get; set; }

        public string text
        {
            get => current;
            set
            {
                var v = value ?? "";
                if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
                if (v == current) return;
                current = v;
                onValueChanged.Invoke(current);
            }
        }
    }

    public class ScrollRect : UIBehaviour
    {
        RectTransform contentRef;

        public RectTransform content
        {
            get
            {
                // A "Content" child is created on first read when none was set, while Unity's
                // ScrollRect returns null until content is assigned.
                if (contentRef == null)
                {
                    var go = new GameObject("Content");
                    go.transform.SetParent(transform, false);
                    contentRef = (RectTransform)go.transform;
                }
                return contentRef;
            }
            set => contentRef = value;
        }

        public Vector2 normalizedPosition { get; set; }
    }
}
