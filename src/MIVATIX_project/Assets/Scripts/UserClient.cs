using System;
using System.Collections.Generic;

// Client connecte (UserClientConnection.php), avec ses dossiers d'appartements.
[Serializable]
public class UserClient
{
    public int id;
    public string login;
    public string mail;
    public string firstName;
    public string lastName;
    public int cgvDiveValidate;
    public int cgvPromotorValidate;
    public int cgv_update;

    public List<MIVATIXOverview> m_MIVATIXOverviewList = new List<MIVATIXOverview>();
}

// Dossier MIVATIX d'un client pour un appartement (GetUserClientMIVATIXOverview.php) ;
// id vaut -1 pour un appartement attribue sans dossier (GetUserFreeAssign.php).
[Serializable]
public class MIVATIXOverview
{
    public int id;
    public int idClient;
    public int idAppartement;
    public int mivatix_id;
    public int mivatix_enable; // bit i : categorie TypeMIVATIX i ouverte

    public Appartement m_AppartementInfo;

    public MIVATIXOverview(int idClient, int idAppartement)
    {
        id = -1;
        this.idClient = idClient;
        this.idAppartement = idAppartement;
    }
}
