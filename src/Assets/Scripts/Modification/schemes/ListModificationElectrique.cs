/*
 * Wraps an array of modification records in one serializable object field.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

[Serializable]
public class ListModificationElectrique
{
    public ModificationElectrique[] elec_modifs;
}
