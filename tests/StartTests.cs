using System.IO;
using UnityEngine.UI;
using Xunit;

public class StartTests
{
    // Le client d'exemple se connecte : la scene de l'appartement s'ouvre sur son premier appartement, meubles et
    // etiquettes charges.
    [Fact]
    public void SampleClientLogsInToTheLoadedApartment()
    {
        using (Session session = new Session())
        {
            session.Login();
            string screen = session.Run("show Canvas");

            Assert.Contains("m_ClientName \"Jeanne Martin\"", screen);
            Assert.Contains("m_DisplayAppartName \"A01\"", screen);
            // The list is opened and shown in one Run, and the output of both commands is joined.
            Assert.Contains("Text \"A02\"", session.Run("click Canvas/ListeAppartements", "show Canvas/m_CanvasListAppart"));
            Assert.Contains("Porte_SEJO_CHPA", session.Run("show Appartement/Appartement/Appartement/Etage_0/Mur_Mint_01"));
            Assert.Contains("Sol Séjour", session.Run("show m_LabelNull/m_LabelSol"));
        }
    }

    // Un appartement sans meubles finit lui aussi de charger : le bouton de rendu, ouvert une fois tout charge, repond.
    [Fact]
    public void ApartmentWithoutFurnitureFinishesLoading()
    {
        // The furniture list is emptied before the server starts. Connect is used, not Login,
        // because Login waits for at least one object and would time out.
        using (Session session = new Session(data => File.WriteAllText(data.DataFile("db/furniture.json"), "[]")))
        {
            session.Connect("acheteur", "Dive2026");
            session.Until(() => CanvasManager.instance != null && CanvasManager.instance.m_Render.GetComponent<Button>().interactable);
        }
    }
}
