/*
 * A card for one Configuration. Init shows its name. Check makes it the only checked card under
 * its parent, stores it as the file loader's current config and refreshes the total price.
 * OpenPlan opens the plan carousel for this configuration.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ConfigurationCard : MonoBehaviour
{
    public Configuration m_Configuration;

    public Image m_Miniature;
    public TextMeshProUGUI m_Title;
    public TextMeshProUGUI m_LastModif;

    public Image m_Checkbox;
    public Image m_PMRIcon;

    public Sprite m_Unckeck;
    public Sprite m_Check;
    public Sprite m_PMRCheck;
    public Sprite m_PMRUncheck;

    public bool m_Selected = false;

    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void Init() {
        m_Title.text = m_Configuration.name;
    }

    public void Check() {
        // Every sibling needs a ConfigurationCard because the GetComponent result is used without
        // a null check. This card is unchecked too and then re-checked below.
        for (int i = 0; i < transform.parent.childCount; i++) {
            transform.parent.GetChild(i).GetComponent<ConfigurationCard>().Uncheck();
        }
        m_Checkbox.sprite = m_Check;
        m_Selected = true;
        m_LastModif.color = new Color(0.4431373f, 0.7568628f, 0.6588235f);

        CanvasManager.instance.m_FileLoader.m_CurrentConfig = m_Configuration;
        CanvasManager.instance.UpdateTotalMIVATIXPrice();
    }

    public void Uncheck() {
        m_Checkbox.sprite = m_Unckeck;
        m_Selected = false;
        m_LastModif.color = new Color(0, 0, 0);
    }

    public void OpenPlan() {
        CanvasManager.instance.m_CarouselPlan.gameObject.SetActive(true);

        // For configuration id 12 the folder is "../../../.." plus the appartement's filePath plus
        // "c12", and "c12" is passed again as the last argument.
        CanvasManager.instance.CarouselCouroutine("../../../.." + CanvasManager.instance.m_FileLoader.m_CurrentAppart.filePath + "c" + m_Configuration.id, CanvasManager.instance.m_CarouselPlan, "configPlanCarousel", "c" + m_Configuration.id);

        CanvasManager.instance.TogglePlan();
    }
}
