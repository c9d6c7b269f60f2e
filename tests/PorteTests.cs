using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using DivePlayer;
using Xunit;

public class PorteTests
{
    // Inverser le sens d'ouverture de la porte : la modification est enregistree et son prix va au dossier des portes
    // (prix de la famille 6 a l'etape 0 : (40 + 20) x 1,1 x 1,2), pas a celui du faux plafond ; la fenetre d'orientation
    // affiche le prix enregistre.
    [Fact]
    public void DoorOrientationIsSavedAndPricedOnTheDoorRecord()
    {
        using (Session session = new Session())
        {
            session.Login();
            // The steps run in this order: open the category, wait, select the door, open the
            // orientation mode, flip it with the gizmo, validate.
            session.Run("call MIVATIXManager.OpenMIVATIX \"porte\"", "wait 1.5", "pick Appartement/Appartement/Appartement/Etage_0/Mur_Mint_01/Porte_SEJO_CHPA",
                "call MIVATIXPorte.SelectSensPorte", "pick MovementHandlers/Sens/GizmoSens", "call MIVATIXPorte.OnValiderOrientation");

            MIVATIXPorte porte = (MIVATIXPorte)MIVATIXManager.instance.GetMIVATIXParentByTag("porte");
            session.Until(() => porte.m_ModificationList.Count == 1 && porte.m_ModificationList[0].id != 0);
            Assert.Equal((int)TypeModification.Orientation, porte.m_ModificationList[0].modification_type);
            Assert.Equal((int)PorteOrientation.SensInverse, porte.m_ModificationList[0].opening_direction);
            // The price text is the saved price's default ToString followed by " €", so the format
            // follows the current culture.
            Assert.Equal(porte.m_ModificationList[0].modif_price + " €", CanvasManager.instance.m_OrientationPortePrix.text);

            // The dossier total is updated after the save, so the test waits for it before
            // comparing.
            session.Until(() => session.Dossier()["porte"]["price"].GetValue<double>() > 0);
            // 79.2 = (40 + 20) x 1.1 x 1.2 for family 6 at stage 0.
            Assert.Equal(79.2, session.Dossier()["porte"]["price"].GetValue<double>(), 3);
            // The door price must not reach the false ceiling's dossier.
            Assert.Equal(0, session.Dossier()["plafond"]["price"].GetValue<double>());
        }
    }

    // La poignee de la porte, posee sur son accroche, prend le modele choisi dans la liste ; validee, elle est
    // enregistree et la fenetre de propagation chiffre les deux poignees de l'exemple (2 x 35 €), que la propagation
    // enregistre toutes deux.
    [Fact]
    public void DoorHandleChangeIsSavedAndPropagated()
    {
        using (Session session = new Session())
        {
            session.Login();
            string list = "Canvas/m_ModificationChoicePanelPorte/m_LabelListPrefab(Clone)/";
            FurnitureBehaviour handle = ObjectManager.instance.m_ObjectsInfo.Single(f => f.name == "Poignee_SEJO_CHPA");
            // Before any change, the handle sits exactly on the door's Accroche_Poignee anchor.
            Assert.Equal(PlayerHost.Find("Appartement/Appartement/Appartement/Etage_0/Mur_Mint_01/Porte_SEJO_CHPA/Objet/Objet/Modele/Accroche_Poignee")
                .transform.position, handle.transform.position);
            session.Run("call MIVATIXManager.OpenMIVATIX \"porte\"", "wait 1.5", "pick Appartement/Appartement/Appartement/Etage_0/Mur_Mint_01/Porte_SEJO_CHPA",
                "call MIVATIXPorte.SelectModificationPoignee", "click Canvas/m_ModificationChoicePanelPorte/m_LabelTitlePrefab(Clone)",
                "click " + list + "List/Content/m_ObjectIterationPrefab(Clone)[1]");
            // Row [1] of the list is model 19.
            session.Until(() => handle.m_ObjectInfo.id == 19);
            session.Run("click " + list + "Buttons/Validate");
            Assert.True(CanvasManager.instance.m_PropagatePortePanel.activeSelf);
            // 70 is 2 x 35, one price per handle. The text must match exactly, including the "\n".
            Assert.Equal("Prix des modifications : \n 70€", CanvasManager.instance.m_PropagatePortePrice.text);

            session.Run("click Canvas/m_PropagatePortePanel/Oui");
            session.Until(() => JsonNode.Parse(File.ReadAllText(session.DataFile("db/porte.json"))).AsArray().Count == 2);
            JsonArray rows = JsonNode.Parse(File.ReadAllText(session.DataFile("db/porte.json"))).AsArray();
            // OrderBy makes the check independent of the order in which the rows were saved.
            Assert.Equal(new[] { 24, 25 }, rows.Select(r => (int)r["furniture_id"]).OrderBy(id => id));
            Assert.All(rows, r => Assert.Equal(19, (int)r["current_object_id"]));
            Assert.All(rows, r => Assert.Equal(35, (double)r["modif_price"]));
        }
    }
}
