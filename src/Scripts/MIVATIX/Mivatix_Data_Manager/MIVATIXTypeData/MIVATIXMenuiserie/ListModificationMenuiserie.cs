/*
 * Serializable wrapper whose menuiserie_modifs array lets JsonUtility read a list of
 * ModificationMenuiserie records.
 */
using UnityEngine;


[System.Serializable]
public class ListModificationMenuiserie
{
    public ModificationMenuiserie[] menuiserie_modifs;
}
