using System.Collections.Generic;
using UnityEngine;

public class MeshUpdater : MonoBehaviour
{
    public enum PartSide { Top, Floor }

    public CloisonPart m_CloisonPart;
    public LabelComponent m_Label;
    public UserDataBehaviour m_UserData;
    public Vector3[] m_Vertexs;
    public PartSide m_Side;
    public float m_Surface;
    public UvTransform m_LabelUvTransform;
    public List<MeshUpdater> m_DirectAdjFloor = new List<MeshUpdater>();
    public List<CloisonParent> m_CloisonAround = new List<CloisonParent>();
    public CloisonParent m_CloisonMaster;
    public List<MeshUpdater> m_SuroundedBy = new List<MeshUpdater>();
    public bool isOpenCloison;
    public bool refreshCollision;
    public bool update;
    public int heightZFighting;

    public void AssignVertex(Vector3 start, Vector3 end) { }
    public void AssignHeightVertex() { }
    public void SetVertexNewPos(Vector3 start, Vector3 end) { }
    public void ClearBaseList() { }
    public void ApplyThickness() { }
    public bool ApplyHeight() { return false; }
    public void ReplaceAdjFromThick(float a, float b, float c) { }
    public void GetSurface() { }
    public void PositionSurface() { }
    public void FindMostAccurateMaster() { }
    public bool CheckDoor() { return false; }
    public bool IsCollisionEllegible() { return false; }
    public IEnumerable<float> GetValues(string key) { yield break; }
    public void CheckRealMaterial() { }
    public void CheckIfJonctionIsInLabel() { }
    public void BeginDrawNormal() { }
}
