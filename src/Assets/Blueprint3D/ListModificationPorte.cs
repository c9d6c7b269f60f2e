using System;
using UnityEngine;

/// <summary>
/// Classe helper pour la désérialisation JSON des modifications de Porte
/// Format JSON attendu :
/// {
///   "porte_modifs": [
///     {
///       "id": "uuid",
///       "modification_type": 0,
///       "base_object_id": 2,
///       "current_object_id": 2,
///       "furniture_id": 3,
///       "pos_x": 6.0,
///       "pos_y": 0.0,
///       "pos_z": 4.5,
///       "opening_direction": 0,
///       "door_type": 1,
///       "linked_cloison": "uuid_cloison"
///     }
///   ]
/// }
/// </summary>
[System.Serializable]
public class ListModificationPorte
{
    /// <summary>
    /// Field name must equal the JSON key "porte_modifs"; renaming it breaks deserialization of the
    /// whole list.
    /// </summary>
    public ModificationPorte[] porte_modifs;
}

[System.Serializable]
public class ModificationPorte : ModificationMIVATIX
{
    /// <summary>
    /// These public field names mirror the JSON keys one to one, so renaming any field stops that
    /// value from being read.
    /// </summary>
    public int modification_type;
    public int base_object_id;
    public int current_object_id;
    public int furniture_id;
    public float pos_x;
    public float pos_y;
    public float pos_z;
    public int opening_direction;
    public int door_type;
    public string linked_cloison;
}
