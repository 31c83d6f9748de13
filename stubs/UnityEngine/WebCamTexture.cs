// Stand-in for the Unity engine's WebCamTexture and WebCamDevice: two cameras, "Back Camera" and
// "Front Camera". Both show the picture file named by the WEBCAM_IMAGE environment variable
// (decoded with Texture2D.LoadImage, rows bottom-up), or a plain grey 640x480 frame without one.
using System;
using System.IO;

namespace UnityEngine
{
    public struct WebCamDevice
    {
        public string name { get; internal set; }
        public bool isFrontFacing { get; internal set; }
    }

    public class WebCamTexture : Texture
    {
        Color32[] m_Frame;

        public static WebCamDevice[] devices => new[]
        {
            new WebCamDevice { name = "Back Camera" },
            new WebCamDevice { name = "Front Camera", isFrontFacing = true },
        };

        public WebCamTexture(string deviceName)
        {
            this.deviceName = deviceName;
            // The engine reports 16x16 until the first frame arrives.
            m_Width = m_Height = 16;
        }

        public string deviceName { get; }
        public bool isPlaying { get; private set; }

        /// <summary>Every frame brings a new camera picture while the camera plays.</summary>
        public bool didUpdateThisFrame => isPlaying;

        public void Play()
        {
            if (isPlaying) return;
            string path = Environment.GetEnvironmentVariable("WEBCAM_IMAGE");
            var picture = new Texture2D(2, 2);
            if (string.IsNullOrEmpty(path) || !File.Exists(path) || !picture.LoadImage(File.ReadAllBytes(path)))
            {
                if (!string.IsNullOrEmpty(path)) Debug.LogWarning("WebCamTexture: cannot read WEBCAM_IMAGE " + path);
                var grey = new Color32[640 * 480];
                Array.Fill(grey, new Color32(128, 128, 128, 255));
                picture = new Texture2D(640, 480);
                picture.SetPixels32(grey);
            }
            m_Frame = picture.GetPixels32();
            m_Width = picture.width;
            m_Height = picture.height;
            isPlaying = true;
        }

        public void Stop() => isPlaying = false;

        public Color32[] GetPixels32() => (Color32[])m_Frame.Clone();
    }
}
