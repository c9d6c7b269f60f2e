using UnityEngine;
using UnityGLTF;

/// <summary>
/// Donnees d'un objet du modele de l'appartement (les extras de son noeud glTF) : permissions et limites d'une cloison,
/// options de son ouverture de porte, visibilite d'une partie.
/// </summary>
public class UserDataBehaviour : MonoBehaviour
{
    // Cloison
    public bool gaine, base_delete, editable, deletable, door_possible, fusion_adj_floors, ignore_pathfinding;
    public bool modif_base, modif_demi, modif_phonique, modif_renforcer, modif_verriere_demi, modif_verriere_full;
    public float base_height, height_min, height_max, thick_min, thick_max, plinthe_thick_min, plinthe_thick_max;
    public float left_amplitude, right_amplitude;

    // Partie de cloison (face d'un mesh)
    public bool visible = true;
    public bool porte_standard, porte_galandage, porte_applique, porte_multiple, porte_ouverture_seul;
    public bool porte_base_delete, porte_candelete, porte_canmove;

    [SerializeField, HideInInspector] private bool m_ExtrasRead;

    private void Awake()
    {
        ReadExtras();
    }

    // Les valeurs viennent des extras du noeud, une seule fois (une copie garde celles de l'original)
    private void ReadExtras()
    {
        if (m_ExtrasRead)
            return;

        GLTFNodeExtras extras = GetComponent<GLTFNodeExtras>();
        if (extras != null && !string.IsNullOrEmpty(extras.json))
            JsonUtility.FromJsonOverwrite(extras.json, this);

        m_ExtrasRead = true;
    }
}
