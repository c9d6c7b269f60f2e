using TMPro;
using UnityEngine;
using UnityEngine.UI;
using elronor;

// Ligne d'une liste de matériaux : matériau d'une étiquette (sol, peinture, plinthe)
// ou d'une zone de meuble (mobilier, finitions de la menuiserie).
public class MaterialIteration : MonoBehaviour
{
    public DiveMaterial m_Material;
    public FurnitureBehaviour m_LinkedObj;
    public LabelComponent m_LinkedLabel;
    public int m_Iteration;
    public int m_Zone;
    public string m_ZoneName;

    public Image m_Appercu;
    public Image m_Checkbox;
    public TextMeshProUGUI m_MaterialName;
    public TextMeshProUGUI m_MaterialMaker;
    public TextMeshProUGUI m_MaterialDetail;
    public TextMeshProUGUI m_MaterialPrice;

    Color m_UncheckColor = new Color(0.4666f, 0.4766f, 0.4866f);

    public Sprite m_Checked;
    public Sprite m_Uncheck;

    public void Check()
    {
        m_Checkbox.sprite = m_Checked;
        m_MaterialName.color = Color.black;
        m_MaterialPrice.color = Color.black;
    }

    public void UnCheck()
    {
        m_Checkbox.sprite = m_Uncheck;
        m_MaterialName.color = m_UncheckColor;
        m_MaterialPrice.color = m_UncheckColor;
    }

    public void OnSelect()
    {
        if (m_LinkedLabel != null)
        {
            // étiquette : le bouton valider de la liste enregistre
            m_LinkedLabel.SwitchMat(m_Iteration);
            m_LinkedLabel.UpdateFaiencePriceDisplay();
        }
        else
        {
            m_LinkedObj.UncheckMaterialElement();
            m_LinkedObj.TryToModifyZoneColorPropagated(m_ZoneName, m_Material);
            m_LinkedObj.PropagateChangeColorOnLinked(m_ZoneName, m_Material);

            // les listes de la menuiserie n'ont pas de bouton valider : le choix est enregistré ici
            if (MIVATIXManager.instance.GetMIVATIXParentByType(TypeMIVATIX.Menui).isActivate)
            {
                m_LinkedObj.TryToAddModification(m_ZoneName, m_Material);
                m_LinkedObj.PropagateSaveColorOnLinked(m_ZoneName, m_Material);
            }
        }

        Check();
    }
}
