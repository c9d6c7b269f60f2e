/*
 * Expands or collapses one UI section, turning its arrow to 90 degrees when open and 270 when
 * closed; opening through OnSelect hides each panel in m_Other, accordion style.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class OpenPanelCloison : MonoBehaviour
{

    public GameObject m_ToToggle;
    public RectTransform m_Arrow;
    public void OnSelect()
    {
        m_ToToggle.SetActive(!m_ToToggle.activeSelf);
        // Reads the state after the flip, so this branch runs when the section has just opened.
        if (m_ToToggle.activeSelf)
        {
            m_Arrow.localEulerAngles = new Vector3(0f,0f,90f);
            for (int i = 0; i < m_Other.Count; i++)
            {
                m_Other[i].Hide();
            }
        }
        else
        {
            ResetArrow();
        }

    }

    public void ResetArrow()
    {
        m_Arrow.localEulerAngles = new Vector3(0f, 0f, 270f);
    }

    /// <summary>
    /// Unlike OnSelect, this opens the section without hiding the panels in m_Other.
    /// </summary>
    public void Display()
    {
        m_ToToggle.SetActive(true);
        m_Arrow.localEulerAngles = new Vector3(0f, 0f, 90f);
    }
    
    public List<OpenPanelCloison> m_Other = new List<OpenPanelCloison>();

    public void Hide()
    {
        m_ToToggle.SetActive(false);
        m_Arrow.localEulerAngles = new Vector3(0f, 0f, 270f);
    }
}
