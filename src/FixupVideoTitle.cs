using System.Collections;
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Once the video plays, rearranges the Mask under the "Title" child depending on Lang.LANGUAGE,
/// then rebuilds the layout.
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class FixupVideoTitle : MonoBehaviour
{
    RectTransform _rectTransform;
    MediaPlayer _mediaPlayer;
    Transform _titleTransform;

    void Awake()
    {
        _rectTransform = GetComponent<RectTransform>();
        _mediaPlayer = GetComponentInChildren<MediaPlayer>();
        _titleTransform = transform.FindInChildren(t => t.name == "Title");
    }

    public void OnEnable()
    {
        // Starts again on every enable, so the rearrangement repeats each time the object is
        // shown.
        StartCoroutine( DoUpdate());
    }

    IEnumerator DoUpdate()
    {
        yield return new WaitUntil(() => ((_mediaPlayer.Control != null) && (_mediaPlayer.Control.IsPlaying())));
        // Waits until EnableTextOnVideoStart has turned itself off, meaning the title text has
        // been shown.
        yield return new WaitUntil(() => (!GetComponentInChildren<EnableTextOnVideoStart>().enabled));

        switch (Lang.LANGUAGE)
        {
            case Lang.Language.Arabic:
            case Lang.Language.Chinese:
            case Lang.Language.Japanese:
            case Lang.Language.Korean:
            case Lang.Language.Russian:
                // Moves the Mask from Title onto its first child and puts the second child under
                // it, so the first child clips the second.
                if (_titleTransform.childCount > 1)
                {
                    Destroy(_titleTransform.GetComponent<Mask>());
                    Transform firstChild = _titleTransform.GetChild(0);
                    Mask firstChildMask = firstChild.GetComponent<Mask>();
                    if (firstChildMask == null)
                    {
                        firstChildMask = firstChild.gameObject.AddComponent<Mask>();
                    }

                    firstChildMask.showMaskGraphic = false;

                    // Setting parent keeps the world position.
                    _titleTransform.GetChild(1).parent = firstChild;
                }

                break;
            case Lang.Language.English:
            case Lang.Language.French:
            case Lang.Language.German:
            case Lang.Language.Italian:
            case Lang.Language.Portuguese:
            case Lang.Language.Spanish:
                // Undoes the arrangement above. Only when Title's sole child is a TMP_SubMeshUI
                // holding the media player does the Mask go back on Title, with the player
                // directly under it.
                if (_titleTransform.childCount == 1)
                {
                    var transform = _titleTransform.GetChild(0);

                    if (transform.GetComponent<TMPro.TMP_SubMeshUI>() != null && transform.childCount == 1 && transform.GetChild(0).gameObject == _mediaPlayer.gameObject)
                    {
                        Mask parentMask = _titleTransform.GetComponent<Mask>();
                        if (parentMask == null)
                        {
                            parentMask = _titleTransform.gameObject.AddComponent<Mask>();
                        }

                        parentMask.showMaskGraphic = false;

                         _mediaPlayer.transform.SetParent(_titleTransform);
                    }
                }

                break;
        }

        // Reparenting changes the layout, so rebuild now rather than on the next pass.
        LayoutRebuilder.ForceRebuildLayoutImmediate(_rectTransform);
    }
}
