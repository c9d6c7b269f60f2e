using UnityEngine;

// Élément du panneau de hauteur de faïence (CanvasManager.m_FaiencePanel / m_FaienceElementList).
// Aucun script n'ouvre ce panneau ni ne lit ses éléments.
public class FaienceElementBehaviour : MonoBehaviour
{
}
