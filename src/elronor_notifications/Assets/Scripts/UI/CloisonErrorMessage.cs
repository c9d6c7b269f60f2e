/*
 * Shows an error text in a CanvasGroup that is hidden at start. ActivateErrorMessage makes it
 * fully opaque and starts a countdown of m_DisplayedTime seconds. Update fades the group out over
 * half a second when the countdown ends. Both do nothing unless m_IsEnable is set.
 */
using UnityEngine;
using DG.Tweening;
using TMPro;

public class CloisonErrorMessage : MonoBehaviour
{
    public TextMeshProUGUI m_ErrorMessage;
    public float m_DisplayedTime = 5f;
    public bool m_IsEnable;

    private bool popupActive;
    private CanvasGroup group;
    private float actualTime;

    // Start is called before the first frame update
    void Start()
    {
        group = GetComponent<CanvasGroup>();
        group.alpha = 0;
    }

    // Update is called once per frame
    void Update()
    {
        if(m_IsEnable)
        {
            if(popupActive)
            {
                actualTime -= Time.deltaTime;
                if(actualTime <= 0)
                {
                    popupActive = false;
                    group.DOFade(0f, 0.5f);
                }
            }
        }
    }

    public void ActivateErrorMessage(string error)
    {
        if(m_IsEnable)
        {
            m_ErrorMessage.text = error;
            // A new message while one is showing restarts the full countdown.
            actualTime = m_DisplayedTime;
            group.alpha = 1f;
            popupActive = true;
        }
    }
}
