/*
 * A list row for one selectable object: it shows the object's name, reference and price, and
 * selecting it checks only this row in the manager's shared list. It then starts a coroutine on
 * the linked furniture to swap in this row's model, and afterwards updates the electrical, door
 * and bathroom handlers that are active.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ObjectListIteration : MonoBehaviour
{
    public ObjectDIVE m_LinkedObject;
    public FurnitureBehaviour m_LinkedGameObject;
    public int m_Iteration;

    public GameObject m_InfoGO;
    public Image m_InfoImage;
    public Image m_Appercu;

    public Image m_Checkbox;
    public TextMeshProUGUI m_MaterialName;
    public TextMeshProUGUI m_MaterialReference;
    public TextMeshProUGUI m_MaterialPrice;
    public TextMeshProUGUI m_MaterialMaker;
    public TextMeshProUGUI m_MaterialDetail;

    /// <summary>
    /// Grey for unchecked rows; only name, reference and price are recolored, maker and detail keep
    /// their color.
    /// </summary>
    Color m_UncheckColor = new Color(0.4666f, 0.4766f, 0.4866f);

    public Sprite m_Checked;
    public Sprite m_Uncheck;
    public Sprite m_Info;
    public Sprite m_Close;
       
    public void Check()
    {
        m_Checkbox.sprite = m_Checked;
        m_MaterialName.color = Color.black;
        m_MaterialReference.color = Color.black;
        m_MaterialPrice.color = Color.black;
    }

    public void UnCheck()
    {
        m_Checkbox.sprite = m_Uncheck;
        m_MaterialName.color = m_UncheckColor;
        m_MaterialReference.color = m_UncheckColor;
        m_MaterialPrice.color = m_UncheckColor;
    }

    public void OnSelect()
    {
        // Every row in the manager's list is unchecked, this one included, before Check runs, so
        // only this row ends up checked.
        for (int i = 0; i < MIVATIXManager.instance.m_ObjectListIteration.Count; i++)
        {
            MIVATIXManager.instance.m_ObjectListIteration[i].UnCheck();
        }

        Check();

        // The callback runs once the model change is done; each handler is found by its tag and
        // only called if its isActivate is set.
        StartCoroutine(m_LinkedGameObject.ChangeModel(m_LinkedObject, delegate
        {
            MIVATIXElectrique TMAE = MIVATIXManager.instance.GetMIVATIXParentByTag("electrique") as MIVATIXElectrique;
            if(TMAE.isActivate)
            {
                TMAE.ChangeLinkedObject(m_LinkedGameObject);
            }
            MIVATIXPorte TMAP = MIVATIXManager.instance.GetMIVATIXParentByTag("porte") as MIVATIXPorte;
            if (TMAP.isActivate)
            {
                TMAP.ChangeLinkedObject(m_LinkedGameObject);
            }
            MIVATIXSalleDeBain TMASDB = MIVATIXManager.instance.GetMIVATIXParentByTag("salledebain") as MIVATIXSalleDeBain;
            if (TMASDB.isActivate)
            {
                TMASDB.CheckWCState(m_LinkedGameObject);
                TMASDB.CheckReceiverState(m_LinkedGameObject);
                // When the type IDs include 276, the bathroom handler also gets SwitchBainDouche.
                if (m_LinkedObject.m_TypeID.Contains(276))
                {
                    TMASDB.SwitchBainDouche();
                }
            }
        }, true, false));
    }

    public void ToggleInformation()
    {
        // The icon is picked from the state before the toggle: an open panel is closing, so it
        // gets the info icon back.
        if (m_InfoGO.activeSelf)
        {
            m_InfoImage.sprite = m_Info;
        }
        else
        {
            m_InfoImage.sprite = m_Close;
        }
        m_InfoGO.SetActive(!m_InfoGO.activeSelf);
    }

    public void OpenFullscreenImage()
    {
        StartCoroutine(m_LinkedGameObject.GetLinkedImage(m_LinkedObject.id));
    }
}
