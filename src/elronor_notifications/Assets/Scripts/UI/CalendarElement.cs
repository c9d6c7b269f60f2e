/*
 * Binds an element to one TypeMIVATIX value. Init passes the value to its ApplyGUI and clears
 * isUpdate so the icon and text are reapplied. It also replaces any earlier click listener with
 * one calling GoToMonth.
 */
using UnityEngine;
using UnityEngine.UI;
using elronor;

public class CalendarElement : MonoBehaviour
{
    public TypeMIVATIX m_MIVATIX;
    public Button m_Button;
    public ApplyGUI m_GUIApplication;
    public CalendarMivatixItem m_CalendarScript;
    public GameObject m_Expired;

    public void Init(TypeMIVATIX assignedMIVATIX)
    {
        m_MIVATIX = assignedMIVATIX;
        m_GUIApplication.m_Mivatix = m_MIVATIX;
        m_GUIApplication.isUpdate = false;
        m_Button.onClick.RemoveAllListeners();
        m_Button.onClick.AddListener(() => { m_CalendarScript.GoToMonth(); });
    }
}
