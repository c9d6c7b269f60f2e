using UnityEngine;

// Outil verrouillé par les autorisations d'interface de l'appartement (CanvasManager.GetAuthorisationInterface).
// Le CanvasGroup bloque l'outil sans toucher à son Button, que d'autres scripts rendent interactable.
[RequireComponent(typeof(CanvasGroup))]
public class LockedUI : MonoBehaviour
{
    public GameObject m_LockIcon;

    private bool m_Locked;

    public bool locked
    {
        get { return m_Locked; }
        set
        {
            m_Locked = value;
            GetComponent<CanvasGroup>().interactable = !value;
            if (m_LockIcon != null)
            {
                m_LockIcon.SetActive(value);
            }
        }
    }
}
