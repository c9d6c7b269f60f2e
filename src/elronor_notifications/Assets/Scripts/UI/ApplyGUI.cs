/*
 * Waits until GuiManager reports as many loaded icons as mivatixIcons holds, then once sets every
 * Image in m_Icons to the sprite for m_Mivatix and every text in m_Texts to its name. isUpdate
 * stops further checks, and clearing it makes the component apply again on a later frame.
 */
using UnityEngine.UI;
using UnityEngine;
using TMPro;
using elronor;

public class ApplyGUI : MonoBehaviour
{
    public TypeMIVATIX m_Mivatix;
    public Image[] m_Icons;
    public TextMeshProUGUI[] m_Texts;
    public bool isUpdate = false;
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (isUpdate == false)
        {
            if (elronor.GuiManager.mivatixIcons.Length == elronor.GuiManager.instance.m_LoadedIcon)
            {
                isUpdate = true;
                for (int j = 0; j < m_Icons.Length; j++)
                {
                    // Options uses the fixed index 14. Every other value uses its own enum number
                    // as the array index.
                    if (m_Mivatix != TypeMIVATIX.Options)
                    {
                        m_Icons[j].sprite = elronor.GuiManager.mivatixIcons[(int)m_Mivatix];
                    }

                    if (m_Mivatix == TypeMIVATIX.Options)
                    {
                        m_Icons[j].sprite = elronor.GuiManager.mivatixIcons[14];
                    }
                }

                for (int i = 0; i < m_Texts.Length; i++)
                {
                    string name = elronor.GuiManager.GetMivatixName(m_Mivatix);
                    m_Texts[i].text = name;
                }

            }
        }
    }
}
