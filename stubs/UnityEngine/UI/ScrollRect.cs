// Stand-in for UnityEngine.UI.ScrollRect (Unity engine, not available here): moves its content's anchoredPosition with
// drags (pointer movement since the drag began, along the enabled axes), scroll-wheel input and inertia, and calls
// onValueChanged in LateUpdate whenever the content has moved, as Unity does. No elastic bounds. The normalized position
// takes content and viewport as centred on each other (0.5 = centred): size from sizeDelta.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
    {
        [System.Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        private RectTransform m_content;
        private RectTransform m_viewport;
        private bool m_horizontal = true;
        private bool m_vertical = true;
        private bool m_inertia = true;
        private float m_decelerationRate = 0.135f;
        private float m_scrollSensitivity = 1f;
        private ScrollRectEvent m_onValueChanged = new ScrollRectEvent();

        private Vector2 m_velocity;
        private bool m_dragging;
        private Vector2 m_pointerStartPosition;
        private Vector2 m_contentStartPosition;
        private Vector2 m_prevPosition;

        public RectTransform content
        {
            get { return m_content; }
            set { m_content = value; }
        }

        public RectTransform viewport
        {
            get { return m_viewport; }
            set { m_viewport = value; }
        }

        public bool horizontal
        {
            get { return m_horizontal; }
            set { m_horizontal = value; }
        }

        public bool vertical
        {
            get { return m_vertical; }
            set { m_vertical = value; }
        }

        public bool inertia
        {
            get { return m_inertia; }
            set { m_inertia = value; }
        }

        public float decelerationRate
        {
            get { return m_decelerationRate; }
            set { m_decelerationRate = value; }
        }

        public float scrollSensitivity
        {
            get { return m_scrollSensitivity; }
            set { m_scrollSensitivity = value; }
        }

        public Vector2 velocity
        {
            get { return m_velocity; }
            set { m_velocity = value; }
        }

        public ScrollRectEvent onValueChanged
        {
            get { return m_onValueChanged; }
            set { m_onValueChanged = value; }
        }

        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set
            {
                SetNormalizedPosition(value.x, 0);
                SetNormalizedPosition(value.y, 1);
            }
        }

        public float horizontalNormalizedPosition
        {
            get { return GetNormalizedPosition(0); }
            set { SetNormalizedPosition(value, 0); }
        }

        public float verticalNormalizedPosition
        {
            get { return GetNormalizedPosition(1); }
            set { SetNormalizedPosition(value, 1); }
        }

        public void StopMovement()
        {
            m_velocity = Vector2.zero;
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            // This method, OnDrag and OnEndDrag do not check the pointer button, so any button
            // drags here. Unity's ScrollRect reacts only to the left button.
            if (!IsActive() || m_content == null)
            {
                return;
            }
            m_pointerStartPosition = eventData.position;
            m_contentStartPosition = m_content.anchoredPosition;
            m_dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_dragging || !IsActive() || m_content == null)
            {
                return;
            }
            Vector2 pointerDelta = eventData.position - m_pointerStartPosition;
            // Screen pixels become content units only by dividing by the parent's scale. Unity's
            // ScrollRect maps the pointer into the viewport's local space, so a rotation counts
            // there too.
            Vector3 parentScale = m_content.parent != null ? m_content.parent.lossyScale : Vector3.one;
            if (parentScale.x != 0f)
            {
                pointerDelta.x /= parentScale.x;
            }
            if (parentScale.y != 0f)
            {
                pointerDelta.y /= parentScale.y;
            }
            SetContentPosition(m_contentStartPosition + pointerDelta);
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            m_dragging = false;
        }

        public virtual void OnScroll(PointerEventData eventData)
        {
            if (!IsActive() || m_content == null)
            {
                return;
            }
            Vector2 delta = eventData.scrollDelta;
            delta.y *= -1f;
            if (m_vertical && !m_horizontal)
            {
                if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
                {
                    delta.y = delta.x;
                }
                delta.x = 0f;
            }
            if (m_horizontal && !m_vertical)
            {
                if (Mathf.Abs(delta.y) > Mathf.Abs(delta.x))
                {
                    delta.x = delta.y;
                }
                delta.y = 0f;
            }
            SetContentPosition(m_content.anchoredPosition + delta * m_scrollSensitivity);
        }

        protected virtual void LateUpdate()
        {
            if (m_content == null)
            {
                return;
            }
            float deltaTime = Time.unscaledDeltaTime;
            Vector2 position = m_content.anchoredPosition;
            if (!m_dragging && m_velocity != Vector2.zero)
            {
                if (m_inertia)
                {
                    m_velocity *= Mathf.Pow(m_decelerationRate, deltaTime);
                    if (Mathf.Abs(m_velocity.x) < 1f)
                    {
                        m_velocity.x = 0f;
                    }
                    if (Mathf.Abs(m_velocity.y) < 1f)
                    {
                        m_velocity.y = 0f;
                    }
                    SetContentPosition(position + m_velocity * deltaTime);
                }
                else
                {
                    m_velocity = Vector2.zero;
                }
            }
            if (m_dragging && m_inertia && deltaTime > 0f)
            {
                Vector2 newVelocity = (m_content.anchoredPosition - m_prevPosition) / deltaTime;
                m_velocity = Vector2.Lerp(m_velocity, newVelocity, deltaTime * 10f);
            }
            // Only a move of the content fires the event here. Unity's ScrollRect also fires it
            // when the view's or the content's bounds change, for example on a resize.
            if (m_content.anchoredPosition != m_prevPosition)
            {
                m_prevPosition = m_content.anchoredPosition;
                if (m_onValueChanged != null)
                {
                    m_onValueChanged.Invoke(normalizedPosition);
                }
            }
        }

        private void SetContentPosition(Vector2 position)
        {
            Vector2 current = m_content.anchoredPosition;
            if (!m_horizontal)
            {
                position.x = current.x;
            }
            if (!m_vertical)
            {
                position.y = current.y;
            }
            if (position != current)
            {
                m_content.anchoredPosition = position;
            }
        }

        private RectTransform ViewRect
        {
            get { return m_viewport != null ? m_viewport : transform as RectTransform; }
        }

        // Hidden length along an axis: content size minus view size.
        private float HiddenLength(int axis)
        {
            RectTransform view = ViewRect;
            float viewSize = view != null ? view.sizeDelta[axis] : 0f;
            float contentSize = m_content.sizeDelta[axis] * m_content.localScale[axis];
            return contentSize - viewSize;
        }

        private float GetNormalizedPosition(int axis)
        {
            if (m_content == null)
            {
                return 0f;
            }
            float hidden = HiddenLength(axis);
            float position = m_content.anchoredPosition[axis];
            if (hidden <= 0f)
            {
                return position < 0f ? 1f : 0f;
            }
            return 0.5f - position / hidden;
        }

        private void SetNormalizedPosition(float value, int axis)
        {
            if (m_content == null)
            {
                return;
            }
            float hidden = HiddenLength(axis);
            // When nothing is hidden, the stub leaves the content where it is. Unity's ScrollRect
            // still works out a position from the bounds and may apply it.
            if (hidden <= 0f)
            {
                return;
            }
            Vector2 position = m_content.anchoredPosition;
            position[axis] = (0.5f - value) * hidden;
            m_content.anchoredPosition = position;
            // Clears the velocity on both axes on every call. Unity's ScrollRect clears only this
            // axis, and only when the content moves by more than 0.01.
            m_velocity = Vector2.zero;
        }
    }
}
