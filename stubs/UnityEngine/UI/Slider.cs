// Stand-in for UnityEngine.UI.Slider (headless), written from the scripts' calls: value clamped to min..max,
// onValueChanged sent when the value changes, the fill rect's anchors follow the value; a press or a drag sets the
// value from the pointer's place along the slider.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Slider : Selectable, IDragHandler
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        [SerializeField] RectTransform m_FillRect;
        [SerializeField] float m_MinValue;
        [SerializeField] float m_MaxValue = 1f;
        [SerializeField] protected float m_Value;
        [SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

        public RectTransform fillRect { get { return m_FillRect; } set { m_FillRect = value; UpdateVisuals(); } }
        public float minValue { get { return m_MinValue; } set { if (m_MinValue == value) return; m_MinValue = value; Set(m_Value); UpdateVisuals(); } }
        public float maxValue { get { return m_MaxValue; } set { if (m_MaxValue == value) return; m_MaxValue = value; Set(m_Value); UpdateVisuals(); } }
        public SliderEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        public virtual float value
        {
            get { return m_Value; }
            set { Set(value); }
        }
        public float normalizedValue
        {
            get { return Mathf.Approximately(minValue, maxValue) ? 0f : Mathf.InverseLerp(minValue, maxValue, value); }
            set { this.value = Mathf.Lerp(minValue, maxValue, value); }
        }

        protected virtual void OnEnable() { Set(m_Value, false); UpdateVisuals(); }

        protected virtual void Set(float input) { Set(input, true); }
        protected virtual void Set(float input, bool sendCallback)
        {
            float v = Mathf.Clamp(input, minValue, maxValue);
            if (m_Value == v) return;
            m_Value = v;
            UpdateVisuals();
            if (sendCallback) m_OnValueChanged.Invoke(v);
        }

        // As Unity's slider: a press and each drag step put the value where the pointer is along the
        // fill's parent rect, left to right.
        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);
            if (IsActive() && IsInteractable()) UpdateDrag(eventData);
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable()) UpdateDrag(eventData);
        }

        void UpdateDrag(PointerEventData eventData)
        {
            var area = (m_FillRect != null ? m_FillRect.parent : null) as RectTransform;
            if (area == null || area.rect.width <= 0) return;
            var canvas = GetComponentInParent<Canvas>();
            var cam = canvas == null || canvas.rootCanvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.rootCanvas.worldCamera;
            Vector3 world = new Vector3(eventData.position.x, eventData.position.y, area.position.z);
            if (cam != null)
            {
                var ray = cam.ScreenPointToRay(eventData.position);
                float enter;
                if (!new Plane(area.forward, area.position).Raycast(ray, out enter)) return;
                world = ray.GetPoint(enter);
            }
            var r = area.rect;
            normalizedValue = Mathf.Clamp01((area.InverseTransformPoint(world).x - r.xMin) / r.width);
        }

        // Left to right: the fill spans 0..value of its parent (or a filled image shows it).
        void UpdateVisuals()
        {
            float n = normalizedValue;
            if (m_FillRect != null)
            {
                var img = m_FillRect.GetComponent<Image>();
                if (img != null && img.type == Image.Type.Filled) img.fillAmount = n;
                else { m_FillRect.anchorMin = new Vector2(0f, 0f); m_FillRect.anchorMax = new Vector2(n, 1f); }
            }
        }
    }
}
