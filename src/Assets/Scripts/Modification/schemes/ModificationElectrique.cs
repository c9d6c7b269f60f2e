/*
 * Flat serializable record of one modification, extending ModificationMIVATIX with identifiers,
 * base and current position and rotation, and two link strings; it holds data only and has no
 * methods.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

[Serializable]
public class ModificationElectrique : ModificationMIVATIX
{
    public int idMIVATIXElectrique;
    public int modificationType;
    public int baseObjectID;
    public int currentObjectID;
    public int furnitureID;
    public int addedModificationID;
    /// <summary>
    /// Each axis is its own float field, so positions and rotations serialize as plain numbers.
    /// </summary>
    public float basePositionX;
    public float basePositionY;
    public float basePositionZ;
    public float currentPositionX;
    public float currentPositionY;
    public float currentPositionZ;
    public float base_rotation_x;
    public float base_rotation_y;
    public float base_rotation_z;
    public float rotationX;
    public float rotationY;
    public float rotationZ;
    public string linkedObject;
    public string linkedAdded;
    public int idLabelVolet;
    public int voletEnable;
}
