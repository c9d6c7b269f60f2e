using System.Collections;
using System.Collections.Generic;
using elronor;
using UnityEngine;

public class MIVATIXSol : MIVATIXParent
{
    public List<ModificationSol> m_ModificationList = new List<ModificationSol>();

    public override void Start()
    {
        m_TypeMIVATIX = TypeMIVATIX.Sol;
        m_MIVATIXType = "sol";
        base.Start();
    }
    public ModificationSol GetModification(int labelId) { return null; }
    public IEnumerator DeleteSolModificationRequest(ModificationSol mod) { yield break; }
}
