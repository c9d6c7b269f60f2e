/*
 * Chooses grey tiling for the living-room floor through the player, then checks the saved
 * modification, its price and place, the server's floor file and the "Mon projet" list.
 */
using System.IO;
using Xunit;

public class SolTests
{
    // Un autre revetement pour le sol du sejour : la modification est enregistree, chiffree au m2 et listee.
    [Fact]
    public void ChosenFloorCoveringIsSavedPricedAndListed()
    {
        using (Session session = new Session())
        {
            session.Login();
            session.ChooseMaterial("sol", "m_LabelNull/m_LabelSol/Sol Séjour", "Carrelage", "Carrelage gris");

            MIVATIXSol sol = (MIVATIXSol)MIVATIXManager.instance.GetMIVATIXParentByTag("sol");
            session.Until(() => sol.m_ModificationList.Count == 1 && sol.m_ModificationList[0].id != 0);
            // 28 €/m2 over the 15.1 m2 living room gives 422.8; the non-zero id awaited above
            // shows the server has saved the row.
            Assert.Equal(28f * 15.1f, sol.m_ModificationList[0].modif_price, 2);
            Assert.Equal("Séjour", sol.m_ModificationList[0].emplacement);
            Assert.Contains("\"idMaterial\":2", File.ReadAllText(session.DataFile("db/sol.json")));

            session.Run("call CanvasManager.PopulateModificationList Sol");
            Assert.Contains("Sol Séjour", session.Run("show Canvas"));
        }
    }
}
