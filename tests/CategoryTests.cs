using elronor;
using Xunit;

public class CategoryTests
{
    // Le faux plafond et la cuisine s'ouvrent depuis le menu par leur nom, chacun fermant l'autre.
    [Fact]
    public void FalseCeilingAndKitchenOpenFromTheMenu()
    {
        using (Session session = new Session())
        {
            session.Login();
            session.Run("call MIVATIXManager.OpenMIVATIX \"fauxplafond\"");
            Assert.Equal(TypeMIVATIX.Plaf, MIVATIXManager.instance.mivatix_active);

            session.Run("call MIVATIXManager.OpenMIVATIX \"cuisine\"");
            Assert.Equal(TypeMIVATIX.Cuis, MIVATIXManager.instance.mivatix_active);
            Assert.False(MIVATIXManager.instance.GetMIVATIXParentByTag("fauxplafond").isActivate);
        }
    }
}
