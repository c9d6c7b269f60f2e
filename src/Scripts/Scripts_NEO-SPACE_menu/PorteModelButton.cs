/*
 * A selectable row for one ObjectDIVE model offered on a FurnitureBehaviour. Init fills in the
 * name, reference and per-unit price. OnSelect makes this the only checked row and asks the linked
 * object to change model. The info button toggles a details panel, and the image button fetches a
 * linked image.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PorteModelButton : MonoBehaviour
{
    public ObjectDIVE m_LinkedObject;
    public FurnitureBehaviour m_LinkedGameObject;

    public GameObject m_InfoGO;

    public Image m_InfoImage;
    public Image m_Appercu;
    public Image m_Checkbox;

    public TextMeshProUGUI m_NameT;
    public TextMeshProUGUI m_Reference;
    public TextMeshProUGUI m_Price;
    public TextMeshProUGUI m_Maker;
    public TextMeshProUGUI m_Detail;

    public Sprite m_Checked;
    public Sprite m_Uncheck;
    public Sprite m_Info;
    public Sprite m_Close;

    private Color m_UncheckColor = new Color(0.4666f, 0.4766f, 0.4866f);

    public void Init(FurnitureBehaviour doorObj, ObjectDIVE model) {
        m_LinkedGameObject = doorObj;
        m_LinkedObject = model;

        m_NameT.text = m_LinkedObject.name;
        m_Reference.text = m_LinkedObject.reference;
        m_Price.text = "+ " + (CanvasManager.FormatNumber((int)m_LinkedObject.price)) + " " + CanvasManager.instance.m_FileLoader.m_CurrentAppart.devise + "/u";
    }

    public void Check() {
        m_Checkbox.sprite = m_Checked;

        m_NameT.color = Color.black;
        m_Reference.color = Color.black;
        m_Price.color = Color.black;
    }

    public void UnCheck() {
        m_Checkbox.sprite = m_Uncheck;

        m_NameT.color = m_UncheckColor;
        m_Reference.color = m_UncheckColor;
        m_Price.color = m_UncheckColor;
    }

    public void OnSelect() {
        // If isObjectIsOnOuverture returns true for this model, the blocking popup opens and the
        // selection is left unchanged.
        if (m_LinkedGameObject.m_DoorOuverture.isObjectIsOnOuverture(m_LinkedObject) == true) {
            CanvasManager.instance.m_CloisonBlockChangeTypePortePopup.SetActive(true);
            return;
        }
        // Every sibling must carry a PorteModelButton.
        for (int i = 0; i < transform.parent.childCount; i++) {
            transform.parent.GetChild(i).GetComponent<PorteModelButton>().UnCheck();
        }

        Check();
        // The coroutine runs on this button, not on the linked object, so it stops if this
        // button's GameObject is deactivated or destroyed.
        StartCoroutine(m_LinkedGameObject.ChangeModel(m_LinkedObject, () => {
                MIVATIXManager.instance.GetMIVATIXParentByTag("porte");
        }, true, false));
    }

    public void ToggleInformation() {
        // The icon follows the state before the toggle: an open panel is about to close, so it
        // gets m_Info.
        if (m_InfoGO.activeSelf == true) {
            m_InfoImage.sprite = m_Info;
        } else {
            m_InfoImage.sprite = m_Close;
        }
        m_InfoGO.SetActive(!m_InfoGO.activeSelf);
    }

    public void OpenFullscreenImage() {
        StartCoroutine(m_LinkedGameObject.GetLinkedImage(m_LinkedObject.id));
    }
}
