using UnityEngine;

/// <summary>
/// The spinner shown while a picture is worked on. Long jobs run on the main thread, so they call
/// Update between their steps to turn it, and check IS_NEXT_FRAME_READY to know when a frame's
/// time has gone by and they should yield so the screen can be drawn.
/// </summary>
public class LoadingAnim : MonoBehaviour
{
    // One step of the spinner in degrees, and the time of one frame at 30 frames a second.
    const float k_StepAngle = 30f;
    const float k_FrameTime = 1f / 30f;

    float m_LastUpdateTime;

    public bool IS_NEXT_FRAME_READY => Time.realtimeSinceStartup - m_LastUpdateTime >= k_FrameTime;

    /// <summary>
    /// Turns the spinner one step; the engine calls it every frame as well.
    /// </summary>
    public void Update()
    {
        transform.Rotate(0f, 0f, k_StepAngle);
        m_LastUpdateTime = Time.realtimeSinceStartup;
    }
}
