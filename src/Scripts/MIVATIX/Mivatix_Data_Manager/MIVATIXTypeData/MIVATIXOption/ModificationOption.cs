/*
 * Serializable saved option choice holding its own id, the option's custom_id, and user, promoter,
 * program and apartment ids.
 */
using System;
using UnityEngine;

[System.Serializable]
public class ModificationOption
{
    public int id;
    public int custom_id;
    public int user_id;
    public int promoteur_id;
    public int program_id;
    public int appart_id;
}
