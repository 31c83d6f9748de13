using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sizes the Image so the sprite fits inside the screen or the canvas reference resolution, keeping
/// its aspect ratio. E.g. a 1920×1080 sprite in a 1080×1920 reference becomes 1080 × 607.5.
/// sizeDelta equals the size only when the anchors meet at one point.
/// </summary>
[RequireComponent(typeof(Image))]
public class FitToScreen : MonoBehaviour
{
    private RectTransform imageRectTransform;
    public bool UpdateOnDimensionsChange = true;

    private void Awake()
    {
        imageRectTransform = GetComponent<RectTransform>();
    }

    private void OnEnable()
    {
        FitImage();
    }

    private void FitImage()
    {
        if (imageRectTransform == null)
            return;

        // Fallback to native resolution if CanvasScaler isn't found
        Vector2 effectiveResolution = new Vector2(Screen.width, Screen.height);

        // Attempt to find a CanvasScaler in parent objects
        CanvasScaler canvasScaler = GetComponentInParent<CanvasScaler>();
        // With ScaleWithScreenSize the canvas works in reference-resolution units, so that is the
        // area to fit.
        if (canvasScaler != null && canvasScaler.uiScaleMode == CanvasScaler.ScaleMode.ScaleWithScreenSize)
        {
            effectiveResolution = canvasScaler.referenceResolution;
        }

        // Obtain a reference to the Image component's sprite
        Sprite sprite = GetComponent<Image>().sprite;
        if (sprite == null)
        {
            Debug.LogWarning("The Image component has no sprite assigned.");
            return;
        }

        // Calculate the ratio of the sprite's width to its height
        float spriteAspectRatio = sprite.rect.width / sprite.rect.height;

        // Calculate the aspect ratio of the current screen or canvas
        float screenAspectRatio = effectiveResolution.x / effectiveResolution.y;

        // Determine if the OG image needs to be scaled by width or height
        if (spriteAspectRatio > screenAspectRatio)
        {
            // Image is wider in proportion; scale by width
            imageRectTransform.sizeDelta = new Vector2(effectiveResolution.x, effectiveResolution.x / spriteAspectRatio);
        }
        else
        {
            // Image is taller or equal in proportion; scale by height
            imageRectTransform.sizeDelta = new Vector2(effectiveResolution.y * spriteAspectRatio, effectiveResolution.y);
        }
    }

    private void OnRectTransformDimensionsChange()
    {
        if (UpdateOnDimensionsChange)
            FitImage();
    }
}
