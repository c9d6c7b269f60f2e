/*
 * Runs a collapsible menu whose entries are this transform's children. When collapsed, only
 * m_LastClicked stays active; when expanded, the other children are activated, apart from a few
 * skipped by name. The arrow image shows the state: -90 degrees when collapsed and 90 when
 * expanded. ToggleMenu flips the state, while ToggleMenuInline sets it explicitly. Both use the
 * first child when no entry has been clicked, so the object needs at least one child, and both
 * then call CanvasManager to hide its popups.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GeneralMenu : MonoBehaviour
{
    /// <summary>
    /// The entry that stays visible when the menu collapses, set through SetLastClicked.
    /// </summary>
    public GameObject m_LastClicked = null;
    public Image m_Arrow;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void SetLastClicked(GameObject go)
    {
        this.m_LastClicked = go;
    }

    public void ToggleMenu()
    {
        // GetChild(0) throws if the menu has no children.
        if (this.m_LastClicked == null)
        {
            m_LastClicked = transform.GetChild(0).gameObject;
        }
        // This value is never changed, so the electrical popup below is always closed.
        bool modifyfalse = false;
        // m_IsOpen starts true, so the first call collapses the menu.
        if (m_IsOpen)
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                Debug.Log(transform.GetChild(i).gameObject.name);
                if (transform.GetChild(i).gameObject != m_LastClicked)
                {
                    transform.GetChild(i).gameObject.SetActive(false);
                } else
                {
                    transform.GetChild(i).gameObject.SetActive(true);
                }
            }
            m_Arrow.rectTransform.localEulerAngles = new Vector3(0, 0, -90);
            m_IsOpen = false;
        } else if (!m_IsOpen)
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                // Children named "FauxPlafond" and "Cuisine" are left in whatever active state
                // they already have, so after a collapse they stay hidden unless one of them was
                // the last clicked entry.
                if (transform.GetChild(i).gameObject.name == "FauxPlafond") continue;
                if (transform.GetChild(i).gameObject.name == "Cuisine") continue;
                transform.GetChild(i).gameObject.SetActive(true);
            }
            m_Arrow.rectTransform.localEulerAngles = new Vector3(0, 0, 90);
            m_IsOpen = true;
        }
        CanvasManager.instance.HideBlockedMIVATIX();
        CanvasManager.instance.ToggleAddElectriquePopup(modifyfalse);
        CanvasManager.instance.ToggleAddPlomberiePopup(false);
        m_Arrow.gameObject.SetActive(true);
    }

    /// <summary>
    /// Without force, only the default entry, the popup hiding and the arrow activation run. With
    /// force, enable chooses between collapsing and expanding. An expand skips only "FauxPlafond",
    /// and it closes the two add popups only when affectmenu is false.
    /// </summary>
    public void ToggleMenuInline(bool force = false, bool enable = false, bool affectmenu = false)
    {
        if (this.m_LastClicked == null)
        {
            m_LastClicked = transform.GetChild(0).gameObject;
        }
        if (force && !enable)
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                if (transform.GetChild(i).gameObject != m_LastClicked)
                {
                    transform.GetChild(i).gameObject.SetActive(false);
                }
                else
                {
                    transform.GetChild(i).gameObject.SetActive(true);
                }
            }
            m_Arrow.rectTransform.localEulerAngles = new Vector3(0, 0, -90);
            m_IsOpen = false;
        } else if (force && enable)
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                if (transform.GetChild(i).gameObject.name == "FauxPlafond") continue;
                transform.GetChild(i).gameObject.SetActive(true);
            }
            m_Arrow.rectTransform.localEulerAngles = new Vector3(0, 0, 90);
            m_IsOpen = true;
            if (!affectmenu)
            {
                CanvasManager.instance.ToggleAddElectriquePopup(false);
                CanvasManager.instance.ToggleAddPlomberiePopup(false);
            }

        }
        CanvasManager.instance.HideBlockedMIVATIX();
        m_Arrow.gameObject.SetActive(true);
    }

    /// <summary>
    /// Starts true, so the menu is treated as expanded until the first toggle.
    /// </summary>
    bool m_IsOpen = true;
}
