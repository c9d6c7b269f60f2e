/*
 * A project row for one TypeMIVATIX. Init binds the type, points the ApplyGUI at it and wires the
 * button to open that type's modification list. It then shows the parent's total price when
 * MIVATIXManager has one and calls Refresh to label the request state.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using elronor;

public class MyProjectElement : MonoBehaviour
{
    public TypeMIVATIX m_MIVATIX;
    public MIVATIX m_ObjMIVATIX;
    public Button m_Button;

    public ApplyGUI m_GUIApplication;

    public TextMeshProUGUI m_Price;
    public TextMeshProUGUI m_State;

    public bool isMobile = false;

    public void Init(TypeMIVATIX assignedMIVATIX) {
        m_MIVATIX = assignedMIVATIX;

        m_GUIApplication.m_Mivatix = m_MIVATIX;
        m_GUIApplication.isUpdate = false;

        // The listeners are cleared first, so calling Init again leaves just one click handler.
        m_Button.onClick.RemoveAllListeners();
        m_Button.onClick.AddListener(() => {
            if (isMobile) {
                // On mobile, the enum value plus one is passed to SetModificationListSibling; for
                // example, value 2 gives 3.
                CanvasManager.instance.SetModificationListSibling((int)m_MIVATIX + 1);
            }
            CanvasManager.instance.PopulateModificationList(m_MIVATIX);
        });

        MIVATIXParent MIVATIXPar = MIVATIXManager.instance.GetMIVATIXParentByType(assignedMIVATIX);

        if (MIVATIXPar != null) {
            UpdateDisplayedPrice(MIVATIXPar.m_TotalPrice);
        }
        Refresh();
    }

    void Update()
    {
        
    }

    public void Refresh() {
        m_ObjMIVATIX = MIVATIXManager.instance.GetMIVATIXByType(m_MIVATIX);

        // States other than 0 to 3 leave m_State as it was.
        switch ((int)m_ObjMIVATIX.state) {
            case 0:
                m_State.gameObject.SetActive(false);
                break;
            case 1:
                m_State.gameObject.SetActive(true);
                m_State.text = "Requete envoyee";
                break;
            case 2:
                m_State.gameObject.SetActive(true);
                m_State.text = "Requete validee";
                break;
            case 3:
                m_State.gameObject.SetActive(true);
                m_State.text = "Requete refusee";
                break;
        }
    }

    public void UpdateDisplayedPrice(float price) {
        m_Price.text = FormatPriceString(price);
    }

    private string FormatPriceString(float price) {
        // Zero and positive prices get a "+". The cast truncates toward zero, so 12.9 becomes 12
        // and -12.9 becomes -12.
        if (price >= 0) {
            return "+" + CanvasManager.FormatNumber((int)price) + " " + CanvasManager.instance.m_FileLoader.m_CurrentAppart.devise;
        } else {
            return (CanvasManager.FormatNumber((int)price) + " " + CanvasManager.instance.m_FileLoader.m_CurrentAppart.devise);
        }
    }
}
