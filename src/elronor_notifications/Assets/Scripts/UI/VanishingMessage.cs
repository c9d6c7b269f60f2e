/*
 * Shows a message in the TextMeshPro element for a given number of seconds, then disables it.
 * Update counts m_CurrentTime down each frame and hides the text once it reaches zero.
 */
using UnityEngine;
using TMPro;
public class VanishingMessage : MonoBehaviour
{
    public TextMeshProUGUI element;
    public float m_CurrentTime;

    private void Update()
    {
        if (m_CurrentTime > 0f)
        {
            m_CurrentTime -= Time.deltaTime;
        }
        else
        {
            element.enabled = false;
            m_CurrentTime = 0f;
        }
    }

    public void DisplayMessage(string message, float time)
    {
        // A time of zero or less is ignored, leaving any current message as it is.
        if (time > 0f)
        {
            element.enabled = true;
            element.text = message;
            m_CurrentTime = time;
        }
    }
}
