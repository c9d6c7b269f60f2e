/*
 * Expands or collapses a list on each title click and turns the arrow to 90 degrees when open and
 * 270 when closed.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class ListingManager : MonoBehaviour
{
    public Image m_Arrow;
    public TextMeshProUGUI m_Name;

    public GameObject m_List;
    public bool activate = false;

    public void OnClickTitle() {
        activate = !activate;
        m_Arrow.transform.localEulerAngles = new Vector3(0, 0, activate == true ? 90 : 270);
        m_List.SetActive(activate);
    }
}
