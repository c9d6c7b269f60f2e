using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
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
            session.Run("call MIVATIXManager.OpenMIVATIX \"sol\"", "wait 1.5", "pick \"m_LabelNull/m_LabelSol/Sol Séjour\"");
            Object.FindObjectsOfType<TypeMaterialManager>().First(title => title.m_TypeName.text == "Carrelage").GetComponent<Button>().Press();
            MaterialIteration tiles = Object.FindObjectsOfType<MaterialIteration>().First(row => row.m_MaterialName.text == "Carrelage gris");
            tiles.GetComponent<Button>().Press();
            tiles.transform.parent.parent.parent.Find("Buttons/Validate").GetComponent<Button>().Press();

            MIVATIXSol sol = (MIVATIXSol)MIVATIXManager.instance.GetMIVATIXParentByTag("sol");
            session.Until(() => sol.m_ModificationList.Count == 1 && sol.m_ModificationList[0].id != 0);
            Assert.Equal(28f * 15.1f, sol.m_ModificationList[0].modif_price, 2);
            Assert.Equal("Séjour", sol.m_ModificationList[0].emplacement);
            Assert.Contains("\"idMaterial\":2", File.ReadAllText(session.DataFile("db/sol.json")));

            session.Run("call CanvasManager.PopulateModificationList Sol");
            Assert.Contains("Sol Séjour", session.Run("show Canvas"));
        }
    }
}
