using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PeintureTests
{
    // Une autre peinture pour les murs du sejour : la ligne enregistree porte la piece sous l'etiquette.
    [Fact]
    public void PaintedLivingRoomWallIsSavedWithItsRoom()
    {
        using (Session session = new Session())
        {
            session.Login();
            session.Run("call MIVATIXManager.OpenMIVATIX \"peinture\"", "wait 1.5", "pick \"m_LabelNull/m_LabelPeinture/Murs Séjour\"");
            Object.FindObjectsOfType<TypeMaterialManager>().First(title => title.m_TypeName.text == "Peinture").GetComponent<Button>().Press();
            MaterialIteration blue = Object.FindObjectsOfType<MaterialIteration>().First(row => row.m_MaterialName.text == "Peinture bleue");
            blue.GetComponent<Button>().Press();
            blue.transform.parent.parent.parent.Find("Buttons/Validate").GetComponent<Button>().Press();

            MIVATIXPeinture peinture = (MIVATIXPeinture)MIVATIXManager.instance.GetMIVATIXParentByTag("peinture");
            session.Until(() => peinture.m_ModificationList.Count == 1 && peinture.m_ModificationList[0].id != 0);
            JsonNode saved = JsonNode.Parse(File.ReadAllText(session.DataFile("db/mur.json"))).AsArray().Single();
            Assert.Equal(3, (int)saved["label_id"]);
            Assert.Equal("Séjour", (string)saved["emplacement"]);
        }
    }
}
