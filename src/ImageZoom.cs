using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class ImageZoom : PinchZoom
{
    public CanvasScaler m_CanvasScaler = null;
    float m_MinWidth = 854;
    float m_MinHeight = 480;
    float m_MaxWidth = 854;
    float m_MaxHeight = 480;
    RectTransform m_RectTransform;

    /// <summary>
    /// Each enable takes the current rect as the minimum size and twice that as the maximum.
    /// </summary>
    void OnEnable()
    {
        Reset(OnZoomChanged);
        m_RectTransform = GetComponent<RectTransform>();
        m_MinWidth = m_RectTransform.rect.width;
        m_MinHeight = m_RectTransform.rect.height;
        m_MaxWidth = m_MinWidth * 2;
        m_MaxHeight = m_MinHeight * 2;
        OnZoomChanged(m_CurrentZoom);
    }

    /// <summary>
    /// zoomScale 0 gives the minimum and 1 the maximum. With a minimum of 854×480, 0.5 gives
    /// 1281×720.
    /// </summary>
    void OnZoomChanged(float zoomScale)
    {
        float width = m_MinWidth + (m_MaxWidth - m_MinWidth) * (zoomScale);
        float height = m_MinHeight + (m_MaxHeight - m_MinHeight) * (zoomScale);

        m_RectTransform.sizeDelta = new Vector2(width, height);
    }
}
