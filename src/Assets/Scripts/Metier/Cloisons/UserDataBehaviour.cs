using UnityEngine;

public class UserDataBehaviour : MonoBehaviour
{
    public bool gaine, base_delete, editable, deletable, visible = true, door_possible, fusion_adj_floors, ignore_pathfinding;
    public bool modif_base, modif_demi, modif_phonique, modif_renforcer, modif_verriere_demi, modif_verriere_full;
    public bool porte_standard, porte_galandage, porte_applique, porte_multiple, porte_ouverture_seul;
    public bool porte_base_delete, porte_candelete, porte_canmove;
    public float base_height, height_min, height_max, thick_min, thick_max, plinthe_thick_min, plinthe_thick_max;
    public float left_amplitude, right_amplitude;
}
