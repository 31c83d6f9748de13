using UnityEngine;
using RenderHeads.Media.AVProVideo;
using TMPro;

/// <summary>
/// Keeps the TMP_Text on this object hidden until the child MediaPlayer starts playing.
/// </summary>
public class EnableTextOnVideoStart : MonoBehaviour
{
    TMP_Text _textToEnable;
    MediaPlayer _mediaPlayer;

    void Awake()
    {
        _textToEnable = GetComponent<TMP_Text>();
        _mediaPlayer = GetComponentInChildren<MediaPlayer>();
        _textToEnable.enabled = false;
    }

    void Update()
    {
        if (_mediaPlayer.Control.IsPlaying())
        {
            _textToEnable.enabled = true;
            // Turning itself off stops the polling and is the signal FixupVideoTitle waits for.
            enabled = false;
        }
    }
}
