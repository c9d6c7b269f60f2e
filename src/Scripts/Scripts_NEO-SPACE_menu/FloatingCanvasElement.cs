/*
 * Keeps a UI element pinned over a world position: each frame it projects wantedPos through the
 * main camera into viewport space, converts that into an anchored position on the CanvasManager's
 * canvas, and hides the element through its CanvasGroup while the point is behind the camera or
 * off screen.
 */
using UnityEngine;
using TMPro;

public class FloatingCanvasElement : MonoBehaviour
{
    public Vector3 wantedPos;

    public TextMeshProUGUI textElement;

    /// <summary>
    /// Remembers the last applied CanvasGroup state, so alpha, interactable and raycast blocking
    /// are written only when visibility changes.
    /// </summary>
    private bool isVisible = true;

    // Use this for initialization
    void Start ()
    {
        
    }
	
	// Update is called once per frame
	void Update ()
    {
        UpdatePointToCanvas(Camera.main, GetComponent<RectTransform>(), wantedPos);
    }

    public bool IsPointVisible(Camera cam, Vector3 point)
    {
        Vector3 screenPoint = cam.WorldToViewportPoint(point);

        if (screenPoint.z > 0 && screenPoint.x >= 0 && screenPoint.x <= 1 && screenPoint.y >= 0 && screenPoint.y <= 1)
        {
            return true;
        }
        return false;
    }

    public void UpdatePointToCanvas(Camera cam, RectTransform uiElement, Vector3 point)
    {
        if (cam == null) return;

        var screenPoint = cam.WorldToViewportPoint(point);

        // The z > 0 test rejects points behind the camera, which would otherwise yield mirrored
        // viewport coordinates.
        if (screenPoint.z > 0 && screenPoint.x >= 0 && screenPoint.x <= 1 && screenPoint.y >= 0 && screenPoint.y <= 1)
        {
            if (!isVisible)
            {
                isVisible = true;
                GetComponent<CanvasGroup>().alpha = 1;
                GetComponent<CanvasGroup>().interactable = true;
                GetComponent<CanvasGroup>().blocksRaycasts = true;
            }

            RectTransform CanvasRect = CanvasManager.instance.gameObject.transform as RectTransform;
            // Viewport 0..1 becomes a centred offset: on an 800-wide canvas, x 0.75 gives 0.75*800
            // - 400 = 200.
            Vector2 UI_Object_Position = new Vector2(
            (screenPoint.x) * CanvasRect.sizeDelta.x - (CanvasRect.sizeDelta.x * 0.5f),
            (screenPoint.y) * CanvasRect.sizeDelta.y - (CanvasRect.sizeDelta.y * 0.5f));

            uiElement.anchoredPosition = UI_Object_Position;
        }
        else
        {
            if (isVisible)
            {
                isVisible = false;
                GetComponent<CanvasGroup>().alpha = 0;
                GetComponent<CanvasGroup>().interactable = false;
                GetComponent<CanvasGroup>().blocksRaycasts = false;
            }
        }
    }
}
