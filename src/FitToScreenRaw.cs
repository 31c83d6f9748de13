using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Works like FitToScreen but takes the aspect ratio from the RawImage's current rect, since there
/// is no sprite to read. Each call keeps that ratio and only changes the scale, so calling it again
/// gives the same size.
/// </summary>
[RequireComponent(typeof(RawImage))]
public class FitToScreenRaw : MonoBehaviour
{
    private RectTransform imageRectTransform;

    private void Awake()
    {
        imageRectTransform = GetComponent<RectTransform>();
    }

    private void OnEnable()
    {
        FitImage();
    }

    public void FitImage()
    {
        if (imageRectTransform == null)
            return;

        // Fallback to native resolution if CanvasScaler isn't found
        Vector2 effectiveResolution = new Vector2(Screen.width, Screen.height);

        // Attempt to find a CanvasScaler in parent objects
        CanvasScaler canvasScaler = GetComponentInParent<CanvasScaler>();
        if (canvasScaler != null && canvasScaler.uiScaleMode == CanvasScaler.ScaleMode.ScaleWithScreenSize)
        {
            effectiveResolution = canvasScaler.referenceResolution;
        }

        RawImage rawImage = GetComponent<RawImage>();
        float ogWidth = rawImage.rectTransform.rect.width;
        float ogHeight = rawImage.rectTransform.rect.height;
        float imageAspectRatio = ogWidth / ogHeight;

        // Calculate the aspect ratio of the current screen or canvas
        float screenAspectRatio = effectiveResolution.x / effectiveResolution.y;

        // Determine if the OG image needs to be scaled by width or height
        if (imageAspectRatio > screenAspectRatio)
        {
            // Image is wider in proportion; scale by width
            imageRectTransform.sizeDelta = new Vector2(effectiveResolution.x, effectiveResolution.x / imageAspectRatio);
        }
        else
        {
            // Image is taller or equal in proportion; scale by height
            imageRectTransform.sizeDelta = new Vector2(effectiveResolution.y * imageAspectRatio, effectiveResolution.y);
        }
    }

    private void OnRectTransformDimensionsChange()
    {
    }
}
