using UnityEngine;
using UnityEngine.UI;

// Bouton d'une catégorie MIVATIX (menu de droite) : utilisable quand la catégorie est chargée,
// que sa requête n'est ni envoyée ni validée et que sa date limite n'est pas passée.
public class ButtonInteractive : MonoBehaviour
{
    // Cadenas affiché quand la catégorie ne peut plus être modifiée
    public GameObject m_Locked;

    public bool mivatixActive = true;
    public bool mivatixDateValid = true;

    // Catégorie chargée (ou en chargement) : le bouton s'ouvre si rien ne le bloque
    public void ActivateButton(bool isActive)
    {
        GetComponent<Button>().interactable = isActive && mivatixActive && mivatixDateValid;
    }

    // false quand la requête de la catégorie est envoyée ou validée
    public void SetMivatixActive(bool active)
    {
        mivatixActive = active;
        UpdateLock();
    }

    // false quand la date limite de la catégorie est passée
    public void SetMivatixDate(bool valid)
    {
        mivatixDateValid = valid;
        UpdateLock();
    }

    private void UpdateLock()
    {
        bool locked = !mivatixActive || !mivatixDateValid;
        if (locked)
        {
            GetComponent<Button>().interactable = false;
        }
        if (m_Locked != null)
        {
            m_Locked.SetActive(locked);
        }
    }
}
