/*
 * A selectable row for one type code and price. Init shows the per-unit price and a label chosen
 * from the code. OnSelect makes this the only checked row and opens the model list if it is
 * closed. Init does not set m_LinkedObject or m_LinkedGameObject, so both must be assigned before
 * OnSelect.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PorteTypeButton : MonoBehaviour
{
    public ObjectDIVE m_LinkedObject;
    public FurnitureBehaviour m_LinkedGameObject;

    public int m_Type;
    public float m_Prix;

    public TextMeshProUGUI m_NameTMP;
    public TextMeshProUGUI m_PriceTMP;
    public Image m_Checkbox;

    public Sprite m_Checked;
    public Sprite m_Uncheck;

    private Color m_UncheckColor = new Color(0.4666f, 0.4766f, 0.4866f);

    public void Init(int type, float price) {
        m_Type = type;
        m_Prix = price;

        m_PriceTMP.text = "+ " + (CanvasManager.FormatNumber((int)m_Prix)) + " " + CanvasManager.instance.m_FileLoader.m_CurrentAppart.devise + "/u";

        switch (m_Type) {
            // -1 shares the label of 274, and any unlisted code gets the default label.
            case -1:
            case 274:
                m_NameTMP.text = "Ouverture uniquement";
                break;
            case 268:
                m_NameTMP.text = "Porte battante";
                break;
            case 269:
                m_NameTMP.text = "Porte a galandage";
                break;
            case 270:
                m_NameTMP.text = "Porte coulissante en applique";
                break;
            case 286:
                m_NameTMP.text = "Porte Multiple";
                break;
            default:
                m_NameTMP.text = "Porte Spéciale";
                break;
        }
    }

    public void Check() {
        m_Checkbox.sprite = m_Checked;

        m_NameTMP.color = Color.black;
        m_PriceTMP.color = Color.black;
    }

    public void UnCheck() {
        m_Checkbox.sprite = m_Uncheck;

        m_NameTMP.color = m_UncheckColor;
        m_PriceTMP.color = m_UncheckColor;
    }

    public void OnSelect() {
        // A true result from isObjectIsOnOuverture shows the blocking popup and leaves every row
        // as it was.
        if (m_LinkedGameObject.m_DoorOuverture.isObjectIsOnOuverture(m_LinkedObject) == true) {
            CanvasManager.instance.m_CloisonBlockChangeTypePortePopup.SetActive(true);
            return;
        }

        // Opening the list through OnClickTitle keeps its arrow and activate flag in step.
        if (CanvasManager.instance.m_ListModelPorte.activate == false) {
            CanvasManager.instance.m_ListModelPorte.OnClickTitle();
        }

        // Every sibling must carry a PorteTypeButton.
        for (int i = 0; i < transform.parent.childCount; i++) {
            transform.parent.GetChild(i).GetComponent<PorteTypeButton>().UnCheck();
        }
        Check();
    }
}
