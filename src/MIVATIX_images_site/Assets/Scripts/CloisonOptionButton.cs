/*
 * Drives one checkbox-style option for a CloisonType. Check shows the checked sprite on this
 * button and then the unchecked sprite on every button in m_Other, so a group of buttons that list
 * each other acts like radio buttons. UpdatePrice looks up the surcharge for the linked type in
 * MIVATIXManager's m_CloisonnementPrices and writes it into the price label, followed by the
 * current apartment's currency.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CloisonOptionButton : MonoBehaviour
{
    public CloisonType m_ButtonLinkedType;
    public Sprite m_Checked, m_Unchecked;
    public TextMeshProUGUI m_Price;
    public Image m_Checkbox;
    /// <summary>
    /// Buttons cleared when this one is checked. If this list holds this button itself, Check ends
    /// with it showing as unchecked.
    /// </summary>
    public List<CloisonOptionButton> m_Other = new List<CloisonOptionButton>();
    public void Check()
    {
        m_Checkbox.sprite = m_Checked;

        // This runs after this button's own sprite is set, so a later UnCheck on a shared entry
        // wins.
        for (int i = 0; i < m_Other.Count; i++)
        {
            m_Other[i].UnCheck();
        }
    }

    public void UnCheck()
    {
        m_Checkbox.sprite = m_Unchecked;
    }

    /// <summary>
    /// Each case casts the price to int, which drops any fraction before FormatNumber is called. It
    /// appends "/ml" only when the matching type_ field is 0. Example: price 120.7, type 0 and
    /// devise "€" give "+ ", then FormatNumber(120), then " €/ml".
    /// </summary>
    public void UpdatePrice()
    {
        switch (m_ButtonLinkedType)
        {
            case CloisonType.Base:
                m_Price.text = "+ " + CanvasManager.FormatNumber((int)MIVATIXManager.instance.m_CloisonnementPrices.modification_cloison_base) + " " + CanvasManager.instance.m_FileLoader.m_CurrentAppart.devise + (MIVATIXManager.instance.m_CloisonnementPrices.type_modification_cloison_base == 0 ? "/ml" : "");
                break;

            case CloisonType.IsolationPhonique:
                m_Price.text = "+ " + CanvasManager.FormatNumber((int)MIVATIXManager.instance.m_CloisonnementPrices.modification_cloison_phonique) + " " + CanvasManager.instance.m_FileLoader.m_CurrentAppart.devise + (MIVATIXManager.instance.m_CloisonnementPrices.type_modification_cloison_phonique == 0 ? "/ml" : "");
                break;

            case CloisonType.Renforcee:
                m_Price.text = "+ " + CanvasManager.FormatNumber((int)MIVATIXManager.instance.m_CloisonnementPrices.modification_cloison_renforcer) + " " + CanvasManager.instance.m_FileLoader.m_CurrentAppart.devise + (MIVATIXManager.instance.m_CloisonnementPrices.type_modification_cloison_renforcer == 0 ? "/ml" : "");
                break;

            case CloisonType.MiVerriere:
                m_Price.text = "+ " + CanvasManager.FormatNumber((int)MIVATIXManager.instance.m_CloisonnementPrices.modification_cloison_demi_verriere) + " " + CanvasManager.instance.m_FileLoader.m_CurrentAppart.devise + (MIVATIXManager.instance.m_CloisonnementPrices.type_modification_cloison_demi_verriere == 0 ? "/ml" : "");
                break;

            case CloisonType.ToutVerriere:
                m_Price.text = "+ " + CanvasManager.FormatNumber((int)MIVATIXManager.instance.m_CloisonnementPrices.modification_cloison_full_verriere) + " " + CanvasManager.instance.m_FileLoader.m_CurrentAppart.devise + (MIVATIXManager.instance.m_CloisonnementPrices.type_modification_cloison_full_verriere == 0 ? "/ml" : "");
                break;

            case CloisonType.Demi:
                m_Price.text = "+ " + CanvasManager.FormatNumber((int)MIVATIXManager.instance.m_CloisonnementPrices.modification_cloison_demi) + " " + CanvasManager.instance.m_FileLoader.m_CurrentAppart.devise + (MIVATIXManager.instance.m_CloisonnementPrices.type_modification_cloison_demi == 0 ? "/ml" : "");
                break;

            // Fixed text for any type without a case. It uses neither FormatNumber nor the
            // apartment's currency.
            default:
                m_Price.text = "+ 0.0 €";
                break;
        }
    }
}
