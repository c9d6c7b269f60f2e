/*
 * Shows loading progress in a popup. A contour fill and a percentage text follow m_ActualLoaded /
 * m_NeededToLoad, and the popup hides itself once the two values are exactly equal. OnError
 * colours the outer contour red and freezes the progress. Reset clears the error and the counts.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class LoadingPopup : MonoBehaviour
{
    public Image m_ContourPopup;
    public Image m_LoadingContour;
    public TextMeshProUGUI m_MainText;
    public TextMeshProUGUI m_LoadingText;

    public Color normalColor = new Color(0.27f, 0.39f, 0.49f);
    public string m_NormalMainText = "Chargement en cours ...";
    public Color errorColor = new Color(0.75f, 0, 0);
    public string m_ErrorMainText = "Une erreur est survenue.";
    public string m_ErrorLoadingText = "";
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
                m_LoadingContour.fillAmount = m_ActualLoaded / m_NeededToLoad;
                // The cast truncates, so 0.756 shows "75%". At exactly 1 the popup hides before
                // "100%" can be written.
                m_LoadingText.text = ((int)(m_ActualLoaded / m_NeededToLoad * 100)).ToString() + "%";
            }
        } else {
            this.gameObject.SetActive(false);
        }
    }

    public void OnError() {
        haveCrash = true;
        m_ContourPopup.color = errorColor;
    }

    public void Reset() {
        haveCrash = false;
        m_ContourPopup.color = normalColor;
        m_ActualLoaded = 0;
        m_NeededToLoad = 1;
    }
}
