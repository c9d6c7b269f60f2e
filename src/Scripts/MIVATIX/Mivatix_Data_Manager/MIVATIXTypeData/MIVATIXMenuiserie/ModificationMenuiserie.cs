/*
 * Serializable record of one joinery change. It extends ModificationMIVATIX with object and
 * furniture ids, base and current position and rotation stored as separate x, y and z floats, a
 * zone string and a material id.
 */
using System;
using UnityEngine;

[System.Serializable]
public class ModificationMenuiserie : ModificationMIVATIX
{
    public int modification_type;
    public int base_object_id;
    public int current_object_id;
    public int furniture_id;
    public int added_furniture;
    public int added_mivatix_type;
    public float base_pos_x;
    public float base_pos_y;
    public float base_pos_z;
    public float pos_x;
    public float pos_y;
    public float pos_z;
    public float base_rot_x;
    public float base_rot_y;
    public float base_rot_z;
    public float rot_x;
    public float rot_y;
    public float rot_z;
    public string zone;
    public int material_id;
}
