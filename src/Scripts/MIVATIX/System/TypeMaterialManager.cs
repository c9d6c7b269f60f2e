using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Titre d'une liste de choix (type de matériau, zone, déclinaison) : son Button ouvre ou ferme la liste,
// la flèche tourne à 90° (ouverte) ou -90° (fermée). Le remplissage et le clic sont faits par l'appelant.
public class TypeMaterialManager : MonoBehaviour
{
    public TextMeshProUGUI m_TypeName;
    public Image m_Arrow;
}
