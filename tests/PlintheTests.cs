/*
 * Picks an oak skirting for the living-room label and checks three results: the in-memory
 * modification (material 6, room Séjour), the db/plinthe.json row for label 32, and the material
 * on the label's two partition skirting meshes.
 */
using System.IO;
using System.Linq;
using DivePlayer;
using UnityEngine;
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
            session.ChooseMaterial("plinthe", "m_LabelNull/m_LabelPlinthe/Plinthes Séjour", "Bois", "Plinthe chêne");

            MIVATIXPlinthe plinthe = (MIVATIXPlinthe)MIVATIXManager.instance.GetMIVATIXParentByTag("plinthe");
            // The test waits for a single row with a nonzero id, since only then are idMaterial,
            // emplacement and the file contents final.
            session.Until(() => plinthe.m_ModificationList.Count == 1 && plinthe.m_ModificationList[0].id != 0);
            Assert.Equal(6, plinthe.m_ModificationList[0].idMaterial);
            Assert.Equal("Séjour", plinthe.m_ModificationList[0].emplacement);
            string saved = File.ReadAllText(session.DataFile("db/plinthe.json"));
            Assert.Contains("\"label_id\":32", saved);
            Assert.Contains("\"idMaterial\":6", saved);

            LabelComponent label = PlayerHost.Find("m_LabelNull/m_LabelPlinthe/Plinthes Séjour").GetComponent<LabelComponent>();
            Assert.Equal(new[] { "Mur_Mint_01_Wall_Plinthe_left_0", "Mur_Mint_01_Wall_Plinthe_left_1" }, label.m_AllSurfaces.Select(s => s.name));
            // The expected material name joins material id 6 and "-label". The "?." makes a
            // renderer with no material yet compare as null, so waiting goes on rather than
            // throwing.
            session.Until(() => label.m_AllSurfaces.All(s => s.GetComponent<MeshRenderer>().sharedMaterial?.name == "6-label"));
        }
    }
}
