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
            session.Run("call MIVATIXManager.OpenMIVATIX \"porte\"", "wait 1.5", "pick Appartement/Appartement/Appartement/Etage_0/Mur_Mint_01/Porte_SEJO_CHPA",
                "call MIVATIXPorte.SelectSensPorte", "pick MovementHandlers/Sens/GizmoSens", "call MIVATIXPorte.OnValiderOrientation");

            MIVATIXPorte porte = (MIVATIXPorte)MIVATIXManager.instance.GetMIVATIXParentByTag("porte");
            session.Until(() => porte.m_ModificationList.Count == 1 && porte.m_ModificationList[0].id != 0);
            Assert.Equal((int)TypeModification.Orientation, porte.m_ModificationList[0].modification_type);
            Assert.Equal((int)PorteOrientation.SensInverse, porte.m_ModificationList[0].opening_direction);
            Assert.Equal(porte.m_ModificationList[0].modif_price + " €", CanvasManager.instance.m_OrientationPortePrix.text);

            session.Until(() => session.Dossier()["porte"]["price"].GetValue<double>() > 0);
            Assert.Equal(79.2, session.Dossier()["porte"]["price"].GetValue<double>(), 3);
            Assert.Equal(0, session.Dossier()["plafond"]["price"].GetValue<double>());
        }
    }
}
