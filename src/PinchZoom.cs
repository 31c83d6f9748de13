using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Turns a two-finger pinch, or the mouse wheel, into a zoom from 0 (none) to 1 (full) and reports
/// every change to the callback given to Reset.
/// </summary>
public class PinchZoom : MonoBehaviour
{
    // How far one pixel of pinch, or one notch of the wheel, moves the zoom.
    const float k_PinchSpeed = 0.002f;
    const float k_WheelSpeed = 0.1f;

    protected float m_CurrentZoom;
    UnityAction<float> m_OnZoomChanged;

    /// <summary>
    /// Goes back to no zoom and keeps callback for the changes that follow. It does not call it.
    /// </summary>
    protected void Reset(UnityAction<float> callback)
    {
        m_CurrentZoom = 0f;
        m_OnZoomChanged = callback;
    }

    void Update()
    {
        float change = Input.mouseScrollDelta.y * k_WheelSpeed;

        if (Input.touchCount == 2)
        {
            // Fingers moving apart zoom in: the change is how much the distance between them grew
            // since the last frame.
            Touch a = Input.GetTouch(0);
            Touch b = Input.GetTouch(1);
            float before = Vector2.Distance(a.position - a.deltaPosition, b.position - b.deltaPosition);
            float now = Vector2.Distance(a.position, b.position);
            change += (now - before) * k_PinchSpeed;
        }

        float zoom = Mathf.Clamp01(m_CurrentZoom + change);
        if (zoom == m_CurrentZoom) return;

        m_CurrentZoom = zoom;
        m_OnZoomChanged?.Invoke(zoom);
    }
}
