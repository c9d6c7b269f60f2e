/*
 * Serializable wrapper that GetModificationList fills by parsing the server's array wrapped under
 * option_modifs.
 */
using UnityEngine;


[System.Serializable]
public class ListModificationOption
{
    public ModificationOption[] option_modifs;
}
