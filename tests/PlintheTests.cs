using System.IO;
using System.Linq;
using DivePlayer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PlintheTests
{
    // Une autre plinthe pour le sejour : les plinthes de la cloison la prennent et la modification est enregistree.
    [Fact]
    public void ChosenSkirtingPaintsItsMeshesAndIsSaved()
    {
        using (Session session = new Session())
        {
            session.Login();
            session.Run("call MIVATIXManager.OpenMIVATIX \"plinthe\"", "wait 1.5", "pick \"m_LabelNull/m_LabelPlinthe/Plinthes Séjour\"");
            Object.FindObjectsOfType<TypeMaterialManager>().First(title => title.m_TypeName.text == "Bois").GetComponent<Button>().Press();
            MaterialIteration oak = Object.FindObjectsOfType<MaterialIteration>().First(row => row.m_MaterialName.text == "Plinthe chêne");
            oak.GetComponent<Button>().Press();
            oak.transform.parent.parent.parent.Find("Buttons/Validate").GetComponent<Button>().Press();

            MIVATIXPlinthe plinthe = (MIVATIXPlinthe)MIVATIXManager.instance.GetMIVATIXParentByTag("plinthe");
            session.Until(() => plinthe.m_ModificationList.Count == 1 && plinthe.m_ModificationList[0].id != 0);
            Assert.Equal(6, plinthe.m_ModificationList[0].idMaterial);
            Assert.Equal("Séjour", plinthe.m_ModificationList[0].emplacement);
            string saved = File.ReadAllText(session.DataFile("db/plinthe.json"));
            Assert.Contains("\"label_id\":32", saved);
            Assert.Contains("\"idMaterial\":6", saved);

            LabelComponent label = PlayerHost.Find("m_LabelNull/m_LabelPlinthe/Plinthes Séjour").GetComponent<LabelComponent>();
            Assert.Equal(new[] { "Mur_Mint_01_Wall_Plinthe_left_0", "Mur_Mint_01_Wall_Plinthe_left_1" }, label.m_AllSurfaces.Select(s => s.name));
            session.Until(() => label.m_AllSurfaces.All(s => s.GetComponent<MeshRenderer>().sharedMaterial?.name == "6-label"));
        }
    }
}
