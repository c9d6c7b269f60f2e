/*
 * Keeps a text label at the screen position of worldPosition each frame and hides the text when
 * the label should not be seen.
 */
using UnityEngine;
using TMPro;

public class UIFaceCamera : MonoBehaviour
{
    public Vector3 worldPosition;

    public TextMeshProUGUI text;

    public LabelComponent label;

	// Use this for initialization
	void Start ()
    {
		
	}
	
	// Update is called once per frame
	void Update ()
    {
        // Position du monde
        Vector3 p = Camera.main.WorldToScreenPoint(this.worldPosition);

        // Screen pixels are written straight to transform.position, which lines up only on a
        // Screen Space Overlay canvas.
        transform.position = p;

        int maskApp = LayerMask.GetMask("Appartement");

        Debug.DrawRay(Camera.main.transform.position, worldPosition - Camera.main.transform.position);
        
        if (label.m_Label.id == 147605 || label.m_Label.id == 147621) {
            Debug.Log(Physics.Raycast(worldPosition, Camera.main.transform.position - worldPosition, 1000, maskApp));
            Debug.Log(label.transform.GetChild(0).gameObject.layer == 13);
            Debug.Log(!CanvasManager.isBetweenFloor(label.transform.position, CanvasManager.instance.currentfloorindex, CanvasManager.instance.floorsValues));
        }

        // The text is hidden if an Appartement-layer collider lies toward the camera within 1000
        // units, if the label's first child is on layer 13, or if isBetweenFloor returns false for
        // the current floor.
        if (Physics.Raycast(worldPosition, Camera.main.transform.position - worldPosition, 1000, maskApp) || label.transform.GetChild(0).gameObject.layer == 13 || !CanvasManager.isBetweenFloor(label.transform.position, CanvasManager.instance.currentfloorindex, CanvasManager.instance.floorsValues)) {
            text.enabled = false;
        } else {
            text.enabled = true;
        }
    }
}
