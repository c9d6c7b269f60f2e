/*
 * Fills m_FooterFill with the fraction loaded and hides itself once m_ActualLoaded equals
 * m_NeededToLoad exactly. OnError turns the bar's own Image red and freezes the fill. Reset
 * restores the colour and the counts.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class LoadingBar : MonoBehaviour
{
    public Image m_FooterFill;

    public Color normalColor = new Color(0.27f, 0.39f, 0.49f);
    public Color errorColor = new Color(0.75f, 0, 0);
    private bool haveCrash = false;

    public float m_NeededToLoad = 1;
    public float m_ActualLoaded;


    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if ((m_NeededToLoad - m_ActualLoaded) != 0) {
            if (!haveCrash) { 
                // 3 of 4 loaded gives a fillAmount of 0.75. After OnError the fill stops moving,
                // but the hide check still runs.
                m_FooterFill.fillAmount = m_ActualLoaded / m_NeededToLoad;
            }
        } else {
            this.gameObject.SetActive(false);
        }
    }

    public void OnError() {
        haveCrash = true;
        GetComponent<Image>().color = errorColor;
    }

    public void Reset() {
        haveCrash = false;
        GetComponent<Image>().color = normalColor;
        m_ActualLoaded = 0;
        m_NeededToLoad = 1;
    }
}
