using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// La geometrie de l'appartement d'exemple : surfaces calculees sur les triangles, cloison deplacee a la poignee.
public class GeometryTests
{
    /// <summary>
    /// Every floor and wall used below sits under this path. A renamed level in the sample
    /// apartment breaks every lookup that uses it.
    /// </summary>
    private const string Etage = "Appartement/Appartement/Appartement/Etage_0/";

    /// <summary>
    /// Reads the surface that the floor's MeshUpdater computes. Find throws or returns null if the
    /// floor is renamed.
    /// </summary>
    private static float Surface(string floor)
    {
        return DivePlayer.PlayerHost.Find(Etage + floor).GetComponent<MeshUpdater>().m_Surface;
    }

    /// <summary>
    /// Converts a world point to screen pixels for a mouse command. InvariantCulture writes the
    /// coordinates with a dot as the decimal separator, whatever the machine's culture.
    /// </summary>
    private static string Mouse(Vector3 world, string how)
    {
        Vector3 screen = Camera.main.WorldToScreenPoint(world);
        return string.Format(CultureInfo.InvariantCulture, "mouse {0} {1} {2}", screen.x, screen.y, how);
    }

    [Fact]
    public void SurfacesAreTheAreasOfTheTriangles()
    {
        using (Session session = new Session())
        {
            session.Login();
            Assert.Equal(15.1f, Surface("Sol_SEJO_01"), 2);
            Assert.Equal(10.8f, Surface("Sol_CHPA_01"), 2);
            Assert.Equal(8.189f, DivePlayer.PlayerHost.Find("m_LabelNull/m_LabelPeinture/Murs Séjour").GetComponent<LabelComponent>().m_Label.surface, 2);
        }
    }

    // La poignee gauche tiree : la cloison recule, la piece derriere elle perd ce que gagne celle de devant ; valide, le
    // deplacement est enregistre, au metre lineaire (famille 8 a l'etape 0 : (40 + 20) x 1,1 x 1,2 x 4,01 m).
    [Fact]
    public void PartitionDraggedByItsHandlerResizesTheRoomsAndIsSavedPriced()
    {
        using (Session session = new Session())
        {
            session.Login();
            session.Run("call MIVATIXManager.OpenMIVATIX \"cloison\"", "wait 1.5", "pick " + Etage + "Mur_Mint_01", "call CloisonManager.OnSelectDeplacer");
            Transform mint = DivePlayer.PlayerHost.Find(Etage + "Mur_Mint_01").transform;
            Vector3 start = mint.position;
            Transform handle = DivePlayer.PlayerHost.Find("MovementHandlers/Left").transform;
            session.Run(Mouse(handle.position, "down"), Mouse(handle.position + handle.right, "move"), "wait 1", Mouse(handle.position + handle.right, "up"), "wait 2");

            // Projects the wall's displacement on the handle's right axis, the axis of the drag. A
            // positive value means the wall followed the handle.
            float moved = Vector3.Dot(mint.position - start, handle.right);
            Assert.True(moved > 0.05f, moved.ToString());
            // Les deux cotes, prises a l'arret, se partagent toujours la meme largeur, au dernier pas de la cloison pres.
            float[] cotes = CloisonManager.instance.m_Cotations.Take(2).Select(c => float.Parse(c.text3D.text.TrimEnd('m'), CultureInfo.InvariantCulture)).ToArray();
            // A precision of 0 compares after rounding to whole metres, which absorbs the
            // partition's last step.
            Assert.Equal(6.28f, cotes[0] + cotes[1], 0);
            // Each metre the partition moves shifts 4 m² from one room to the other. For example,
            // 0.1 m gives 15.1 + 0.4 here and 10.8 - 0.4 below.
            Assert.Equal(15.1f + moved * 4f, Surface("Sol_SEJO_01"), 1);
            Assert.Equal(10.8f - moved * 4f, Surface("Sol_CHPA_01"), 1);

            session.Run("call CloisonManager.OnValidateDeplacer");
            MIVATIXCloison cloison = (MIVATIXCloison)MIVATIXManager.instance.GetMIVATIXParentByTag("cloison");
            // Only a Move entry with a non-zero id satisfies the wait, so an entry not yet saved
            // does not end it.
            session.Until(() => cloison.m_ModificationList.Any(m => m.modification_type == (int)TypeModification.Move && m.id != 0));
            ModificationCloison move = cloison.m_ModificationList.Single(m => m.modification_type == (int)TypeModification.Move);
            Assert.Equal(mint.position.x, move.pos_x);
            // 79.2 per linear metre, which is (40 + 20) x 1.1 x 1.2, times 4.01 m gives about
            // 317.59.
            Assert.Equal(79.2f * 4.01f, move.modif_price, 2);
            Assert.Contains("\"name\":\"Mur_Mint_01\"", File.ReadAllText(session.DataFile("db/cloison.json")));
        }
    }
}
