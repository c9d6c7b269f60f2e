/*
 * Hides or shows a tooltip's background, and its optional expiry image, on each ToogleTooltip call
 * unless LockState has locked it. Start registers the tooltip with CanvasManager and toggles once,
 * so with m_Open starting true the tooltip begins hidden.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class AnimTooltip : MonoBehaviour
{
    public Image m_Background;

    public Image m_Expired;

    private RectTransform rect;
    private float saveHeight = 20.0f;
    public bool m_Open = true;
    public bool m_LastOpen = true;

    private bool m_Lock;
    // Use this for initialization
    void Start ()
    {
        CanvasManager.instance.m_TooltipList.Add(this);
        rect = (transform as RectTransform);
        saveHeight = rect.sizeDelta.y /2;

        ToogleTooltip();
    }
	
	// Update is called once per frame
	void Update () {

    }

    public void ToogleTooltip()
    {
        // A locked tooltip ignores calls and leaves m_Open as it is.
        if (m_Lock == true)
            return;

        if (m_Open)
        {
            m_Background.gameObject.SetActive(false);
            if (m_Expired != null)
            {
                m_Expired.gameObject.SetActive(false);
            }
        }
        else
        {
            m_Background.gameObject.SetActive(true);
            if (m_Expired != null)
            {
                // The expiry image shows only when a parent ButtonInteractive exists and its
                // mivatixDateValid is false.
                if (GetComponentInParent<ButtonInteractive>() != null && GetComponentInParent<ButtonInteractive>().mivatixDateValid == false)
                {
                    m_Expired.gameObject.SetActive(true);
                }
                else {
                    m_Expired.gameObject.SetActive(false);
                }
            }
        }
        // m_Open is flipped last, so after every call it is true exactly when the background is
        // shown.
        m_Open = !m_Open;
    }

    public void LockState(bool wantLock)
    {
        m_Lock = wantLock;
    }

}
