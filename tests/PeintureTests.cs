/*
 * Applies a blue paint to the living-room wall label and checks that db/mur.json then holds
 * exactly one row, tied to label 3 and to the room Séjour.
 */
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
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
            session.ChooseMaterial("peinture", "m_LabelNull/m_LabelPeinture/Murs Séjour", "Peinture", "Peinture bleue");

            MIVATIXPeinture peinture = (MIVATIXPeinture)MIVATIXManager.instance.GetMIVATIXParentByTag("peinture");
            // A nonzero id marks the row as stored. Reading mur.json before that could find no
            // row, and Single() would then throw.
            session.Until(() => peinture.m_ModificationList.Count == 1 && peinture.m_ModificationList[0].id != 0);
            JsonNode saved = JsonNode.Parse(File.ReadAllText(session.DataFile("db/mur.json"))).AsArray().Single();
            Assert.Equal(3, (int)saved["label_id"]);
            Assert.Equal("Séjour", (string)saved["emplacement"]);
        }
    }
}
