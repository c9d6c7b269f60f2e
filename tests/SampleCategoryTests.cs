using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Les categories que l'exemple fournit : electricite, volets roulants, salle de bain, menuiserie.
public class SampleCategoryTests
{
    // Salle de bain : choisir la piece par son etiquette, puis un autre mitigeur pour le robinet pose.
    [Fact]
    public void BathroomTapModelChangeIsSaved()
    {
        using (Session session = new Session())
        {
            session.Login();
            session.Run("call MIVATIXManager.OpenMIVATIX \"salledebain\"", "wait 1.5", "pick \"Canvas/m_LabelSalleDeBain/Salle de bain\"", "wait 1.5",
                "call MIVATIXSalleDeBain.SetTypeToHighlight 242", "pick Canvas/m_ObjNull/Robinet_SDEB_01");
            ObjectListIteration black = Object.FindObjectsOfType<ObjectListIteration>().First(row => row.m_LinkedObject.id == 21);
            black.GetComponent<Button>().Press();
            session.Run("wait 1");
            black.transform.parent.parent.parent.Find("Buttons/Validate").GetComponent<Button>().Press();

            MIVATIXSalleDeBain sdb = (MIVATIXSalleDeBain)MIVATIXManager.instance.GetMIVATIXParentByTag("salledebain");
            session.Until(() => sdb.m_ModificationList.Count == 1 && sdb.m_ModificationList[0].id != 0);
            Assert.Contains("\"currentObjectID\":21", File.ReadAllText(session.DataFile("db/sdb.json")));
            Assert.Equal("Salle de bain", sdb.m_ModificationList[0].emplacement);
        }
    }
}
