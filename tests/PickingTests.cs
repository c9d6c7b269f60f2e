using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

// Ce qu'un clic sur la vue 3D atteint selon la categorie ouverte (InputController).
public class PickingTests
{
    private static GameObject Furniture(string name)
    {
        return DivePlayer.PlayerHost.Find("Canvas/m_ObjNull/" + name);
    }

    [Fact]
    public void ElectricalSelectsASocketButNotADoor()
    {
        using (Session session = new Session())
        {
            session.Login();
            session.Run("call MIVATIXManager.OpenMIVATIX \"electrique\"", "wait 1.5", "pick Canvas/m_ObjNull/Prise_SEJO_01");
            Assert.Equal(Furniture("Prise_SEJO_01"), InputController.instance.m_SelectedGO);

            session.Run("pick Appartement/Appartement/Appartement/Etage_0/Mur_Mint_01/Porte_SEJO_CHPA");
            Assert.Equal(Furniture("Prise_SEJO_01"), InputController.instance.m_SelectedGO);
        }
    }

    [Fact]
    public void DoorCategorySelectsTheDoorBlock()
    {
        using (Session session = new Session())
        {
            session.Login();
            session.Run("call MIVATIXManager.OpenMIVATIX \"porte\"", "wait 1.5", "pick Appartement/Appartement/Appartement/Etage_0/Mur_Mint_01/Porte_SEJO_CHPA");
            MIVATIXPorte porte = (MIVATIXPorte)MIVATIXManager.instance.GetMIVATIXParentByTag("porte");
            Assert.Equal(DivePlayer.PlayerHost.Find("Appartement/Appartement/Appartement/Etage_0/Mur_Mint_01/Porte_SEJO_CHPA"), porte.m_SelectedDoor.furni.gameObject);
        }
    }

    // En mode surface, le clic sur un mur donne l'emplacement du nouvel objet ; un clic au-dessus de l'interface, rien.
    [Fact]
    public void NewObjectGoesWhereTheWallIsClicked()
    {
        using (Session session = new Session())
        {
            session.Login();
            session.Run("call MIVATIXManager.OpenMIVATIX \"electrique\"", "wait 1.5", "call MIVATIXManager.CreateNewObject 237");
            EventSystem.pointerOverUI = true;
            session.Run("pick Appartement/Appartement/Appartement/Etage_0/Mur_MPeinture_01/full0/Mur_MPeinture_01_Wall_Full_right_0");
            Assert.Null(MIVATIXManager.instance.m_NextSurfaceHit.collider);

            EventSystem.pointerOverUI = false;
            session.Run("pick Appartement/Appartement/Appartement/Etage_0/Mur_MPeinture_01/full0/Mur_MPeinture_01_Wall_Full_right_0");
            Assert.Equal("Mur_MPeinture_01_Wall_Full_right_0", MIVATIXManager.instance.m_NextSurfaceHit.collider.name);
        }
    }
}
