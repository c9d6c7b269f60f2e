using Newtonsoft.Json;
using UnityEngine;

//Cette classe sers à gérer les objets groups présents dans la scéne
public class GroupBehaviour : MonoBehaviour
{
    //les information du group ouvent etre dans le json de la dalle 3D ou dans le root.json du dossier models
    //information comment se connecter a la dalle 3D
    public Group m_GroupInfo;

    //contien le rigidbody du groupe si il doit etre crée
    public Rigidbody m_Rigidbody;

    //Prend une references du script MovementBehaviour
    public MovementBehaviour m_MovementBehaviour;
    /// <summary>
    /// When false, ChangeGroupRigidbodyValues leaves the kinematic flag, the constraints and the
    /// collider convex mode untouched.
    /// </summary>
    public bool m_CanChangeConstrain = true;

    //fonction d'initialisation du group
    public void Init()
    {
        // The existing rigidbody is read first so a dynamic group reuses it and a static group can
        // remove it.
        m_Rigidbody = GetComponent<Rigidbody>();

        //fais un test pour faire en sorte d'avoir le rigidbody present dans l'objet si il y en a un 
        //dans le cas que non le structure dois etre statique sinon il dois avoir un rigid body
        if (!m_GroupInfo.is_static)
        {
            if (m_Rigidbody == null)
            {
                //il faut creer le rigidbody car il n'en existe pas
                m_Rigidbody = gameObject.AddComponent<Rigidbody>();
            }

            // Dynamic groups never fall under gravity.
            m_Rigidbody.useGravity = false;
        }
        else if(m_Rigidbody != null)
        {
            // Destroy only takes effect at the end of the frame, so the field is cleared now and
            // later calls see no rigidbody.
            Destroy(m_Rigidbody);
            m_Rigidbody = null;
        }


        // Static groups have no rigidbody by this point, so this call returns early for them.
        if (CloisonManager.instance.m_Cloisonnement == true)
            //change les valeurs du rigidbody du group;
            ChangeGroupRigidbodyValues(false,
                RigidbodyConstraints.FreezeRotationZ |
                RigidbodyConstraints.FreezeRotationY |
                RigidbodyConstraints.FreezeRotationX |
                RigidbodyConstraints.FreezePositionX |
                RigidbodyConstraints.FreezePositionZ |
                RigidbodyConstraints.FreezePositionY);

        //Prend la reference du script MovementBehaviour
        m_MovementBehaviour = GetComponent<MovementBehaviour>();
    }

    //fonction chargé de changer les valeur du rigidbody
    public void ChangeGroupRigidbodyValues(bool kinematic, RigidbodyConstraints constrain)
    {
        //si il n'y a pas de rigidbody on force a sortir de la fonction
        if (m_Rigidbody == null || !m_CanChangeConstrain)
            return;

        //toggle le convexmode pour accelerer les collision avec les object mouvant 
        ChangeConvexMode(!kinematic, new int[0]);

        //changement des différentes valeurs du rigidbody du group
        m_Rigidbody.isKinematic = kinematic;
        // Convex mode is switched first because Unity does not support non-convex mesh colliders
        // on a non-kinematic rigidbody.
        m_Rigidbody.constraints = constrain;
    }

    //enable/disable le convex mode de tout les child du group
    public void ChangeConvexMode(bool enable, int[] ignoreType)
    {
        foreach (MeshCollider obj in gameObject.GetComponentsInChildren<MeshCollider>())
        {
            obj.convex = enable;
        }
    }

    //enable/disable les collisions de tout les child du group
    public void ChangeCollision(bool enable, int[] ignoreType)
    {
        foreach (MeshCollider obj in gameObject.GetComponentsInChildren<MeshCollider>())
        {
            obj.enabled = enable;
        }
    }
}
