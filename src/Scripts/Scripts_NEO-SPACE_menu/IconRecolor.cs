/*
 * Colours a border, background and icon for a selected or unselected state, which SetState sets
 * and ChangeState flips. Every frame, Update then reapplies the alpha from the button's
 * interactable flag and keeps the RGB that the state chose.
 */
using UnityEngine;
using UnityEngine.UI;

public class IconRecolor : MonoBehaviour
{
    public Image m_Border;
    public Image m_Background;
    public Image m_Icon;

    public Button m_Button;

    public Color m_Selected;
    public Color m_Unselected;

    public Color m_BackgroundSelected;
    public Color m_BackgroundUnselected;

    public bool m_IsSelected;

    // Use this for initialization
    void Start () {
        m_IsSelected = false;
        m_Border.color = m_Unselected;
        m_Icon.color = m_Unselected;
        m_Background.color = m_BackgroundUnselected;
	}
	
	// Update is called once per frame
	void Update () {
        if (m_Button != null) {
            if (!m_Button.interactable) {
                // Half alpha marks a button that is not interactable. Because this runs every
                // frame, it overrides the alpha of the palette colours that SetState applies.
                m_Background.color = new Color(m_Background.color.r, m_Background.color.g, m_Background.color.b, 0.5f);
                m_Icon.color = new Color(m_Icon.color.r, m_Icon.color.g, m_Icon.color.b, 0.5f);
            } else {
                m_Background.color = new Color(m_Background.color.r, m_Background.color.g, m_Background.color.b, 1f);
                m_Icon.color = new Color(m_Icon.color.r, m_Icon.color.g, m_Icon.color.b, 1f);
            }
        } else {
            // With no button, the icon is forced back to m_Unselected every frame, so a selected
            // icon colour lasts only until the next Update.
            m_Icon.color = m_Unselected;
        }
	}

    public void SetState(bool activate) {
        if (activate == true) {
            m_IsSelected = activate;
            m_Border.color = m_Selected;
            m_Icon.color = m_Selected;
            m_Background.color = m_BackgroundSelected;
        } else {
            m_IsSelected = activate;
            m_Border.color = m_Unselected;
            m_Icon.color = m_Unselected;
            m_Background.color = m_BackgroundUnselected;
        }
    }

    public void ChangeState() {
        // m_Button is read without a null check, so ChangeState needs a button assigned.
        if (m_Button.interactable == false) {
            return;
        }
        if (m_IsSelected == true) {
            SetState(false);
        } else {
            SetState(true);
        }
    }
}
