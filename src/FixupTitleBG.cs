using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class FixupTitleBG : MonoBehaviour
{
    private RectTransform _rectTransform;

    private void Awake()
    {
        _rectTransform = GetComponent<RectTransform>();
    }

    /// <summary>
    /// Rebuilds at once so the background is sized on its first frame.
    /// </summary>
    private void OnEnable()
    {
        LayoutRebuilder.ForceRebuildLayoutImmediate(_rectTransform);
    }
}
