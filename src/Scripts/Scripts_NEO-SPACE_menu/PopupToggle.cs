/*
 * Shows or hides m_Content on each Toggle call based on its own active flag, and points the arrow
 * at 90 degrees when shown and -90 when hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupToggle : MonoBehaviour
{
    public GameObject m_Content;
    public Image m_Arrow;

    public void Toggle() {
        if (m_Content.activeSelf == true) {
            m_Content.SetActive(false);
            m_Arrow.transform.localEulerAngles = new Vector3(0,0,-90);
        }
        else {
            m_Content.SetActive(true);
            m_Arrow.transform.localEulerAngles = new Vector3(0, 0, 90);
        }
    }
}
