using UnityEngine.UI;

/// <summary>
/// The text viewer's ScrollRect. SnapCrypt finds the viewer's visible area by this type.
/// </summary>
public class ScrollRectNoScale : ScrollRect
{
}
