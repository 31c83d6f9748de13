using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Runs the device camera while this object is enabled and shows it on Image, sized to the
/// camera frame's aspect and fitted to the screen by the image's FitToScreenRaw.
/// </summary>
public class DeviceCameraController : MonoBehaviour
{
    WebCamTexture m_Camera;
    int m_CameraIndex;
    RawImage m_Image;
    Vector2Int m_ShownSize;

    /// <summary>The orientation the UI is laid out for; SnapCrypt sets it with Image.</summary>
    public DeviceOrientation DeviceOrientation { get; set; }

    /// <summary>Where the camera is shown. Setting it moves a running camera there.</summary>
    public RawImage Image
    {
        get => m_Image;
        set
        {
            m_Image = value;
            if (m_Camera != null && m_Camera.isPlaying) ShowCamera();
        }
    }

    void Awake()
    {
        // Start on the camera facing away from the user, as a photo app does.
        m_CameraIndex = Math.Max(0, Array.FindIndex(WebCamTexture.devices, d => !d.isFrontFacing));
    }

    void OnEnable() => StartCamera();

    void OnDisable()
    {
        if (m_Camera != null) m_Camera.Stop();
    }

    void StartCamera()
    {
        WebCamDevice[] devices = WebCamTexture.devices;
        if (devices.Length == 0) return;

        if (m_Camera == null) m_Camera = new WebCamTexture(devices[m_CameraIndex].name);
        m_Camera.Play();
        ShowCamera();
    }

    void Update()
    {
        // A camera reports its real size only once frames arrive, so the image is fitted again then.
        if (m_Camera != null && m_Camera.didUpdateThisFrame && (m_Camera.width != m_ShownSize.x || m_Camera.height != m_ShownSize.y))
            ShowCamera();
    }

    void ShowCamera()
    {
        if (m_Image == null) return;

        m_Image.texture = m_Camera;
        // The frame's size gives the image its aspect; FitToScreenRaw keeps that and scales it to the screen.
        m_ShownSize = new Vector2Int(m_Camera.width, m_Camera.height);
        m_Image.rectTransform.sizeDelta = new Vector2(m_ShownSize.x, m_ShownSize.y);
        FitToScreenRaw fit = m_Image.GetComponent<FitToScreenRaw>();
        if (fit != null) fit.FitImage();
    }

    /// <summary>
    /// Copies the current camera frame into a new RGBA32 texture of the frame's size and hands it
    /// to cb. Nothing happens while the camera is not running.
    /// </summary>
    public void TakePhoto(Action<Texture2D> cb)
    {
        if (m_Camera == null || !m_Camera.isPlaying)
        {
            Debug.LogWarning("DeviceCameraController: the camera is not running");
            return;
        }

        Texture2D photo = new Texture2D(m_Camera.width, m_Camera.height, TextureFormat.RGBA32, false);
        photo.SetPixels32(m_Camera.GetPixels32());
        photo.Apply();
        cb(photo);
    }

    /// <summary>
    /// Moves to the next camera, after the last back to the first, and starts it if the controller
    /// is showing.
    /// </summary>
    public void SwitchCameras()
    {
        int count = WebCamTexture.devices.Length;
        if (count == 0) return;

        m_CameraIndex = (m_CameraIndex + 1) % count;
        if (m_Camera != null)
        {
            m_Camera.Stop();
            Destroy(m_Camera);
            m_Camera = null;
        }
        if (isActiveAndEnabled) StartCamera();
    }
}
