using System.Collections.Generic;
using elronor;
using melderex;

// Ligne de modèle de la menuiserie (mitigeur, vasque) : une ligne d'ObjectListIteration
// dont le modèle remplace celui de tous les meubles de m_ToModify.
public class ObjectMenuiserieIteration : ObjectListIteration
{
    public List<FurnitureBehaviour> m_ToModify = new List<FurnitureBehaviour>();

    // le bouton de la ligne appelle OnSelect sur cette ligne : celui-ci remplace celui d'ObjectListIteration
    public new void OnSelect()
    {
        for (int i = 0; i < MIVATIXManager.instance.m_ObjectMenuiserieIteration.Count; i++)
        {
            MIVATIXManager.instance.m_ObjectMenuiserieIteration[i].UnCheck();
        }

        Check();

        MIVATIXMenuiserie menuiserie = MIVATIXManager.instance.GetMIVATIXParentByType(TypeMIVATIX.Menui) as MIVATIXMenuiserie;
        for (int i = 0; i < m_ToModify.Count; i++)
        {
            FurnitureBehaviour furniture = m_ToModify[i];
            furniture.StartCoroutine(furniture.ChangeModel(m_LinkedObject, delegate
            {
                menuiserie.AddMenuiserieModification(furniture, (int)ModificationMIVATIXType.ChangeModel, "", null);
            }, true));
        }
    }
}
