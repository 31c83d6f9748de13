// Stand-in for RenderHeads' AVPro Video MediaPlayer: no video is decoded. It acts as an
// auto-start player: Control exists from Awake and reports playing from Start on.
using UnityEngine;

namespace RenderHeads.Media.AVProVideo
{
    public interface IMediaControl
    {
        bool IsPlaying();
    }

    public class MediaPlayer : MonoBehaviour
    {
        class PlayerControl : IMediaControl
        {
            public bool m_Playing;
            public bool IsPlaying() => m_Playing;
        }

        PlayerControl m_Control;

        public IMediaControl Control => m_Control;

        void Awake()
        {
            m_Control = new PlayerControl();
        }

        void Start()
        {
            m_Control.m_Playing = true;
        }
    }
}
