/*
 * Shows one row of a tiling's variant list: a checkbox, a material name and a price. Selecting a
 * row unchecks the tiling's children, checks this row, switches the tiling to this variant, then
 * re-marks the rows of the linked label.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Ligne de la liste "Declinaison faïence" : une des étiquettes liées d'une faïence (m_LinkedLabels du parent)
public class FaienceIteration : MonoBehaviour
{
    public int m_Iteration;
    public LabelComponent m_LinkedLabel;

    public Image m_Checkbox;
    public TextMeshProUGUI m_MaterialName;
    public TextMeshProUGUI m_MaterialPrice;

    /// <summary>
    /// Gray used for the name and price of unchecked rows.
    /// </summary>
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

    public void ChangePrice(float price)
    {
        // The cast drops the decimals, so 129.9 is shown as 129.
        m_MaterialPrice.text = "+ " + CanvasManager.FormatNumber((int)price) + CanvasManager.instance.m_FileLoader.m_CurrentAppart.devise;
    }

    public void OnSelect()
    {
        LabelComponent faience = m_LinkedLabel.m_FaienceParent;

        faience.UncheckFaienceChild();
        Check();

        // la déclinaison choisie devient visible, les listes de matériaux et leurs boutons passent sur elle
        faience.ChangeOnUseChildrenLabel(m_Iteration);
        faience.ChangeButtonLink();

        // A row is checked only when its m_Iteration equals the linked label's current index.
        for (int i = 0; i < m_LinkedLabel.m_IterationList.Count; i++)
        {
            if (m_LinkedLabel.m_IterationList[i].m_Iteration == m_LinkedLabel.m_CurrentIndex)
            {
                m_LinkedLabel.m_IterationList[i].Check();
            }
            else
            {
                m_LinkedLabel.m_IterationList[i].UnCheck();
            }
        }
    }
}
