/*
 * Draws one end tick of a dimension line. Each instance reads the two-point LineRenderer on its
 * parent. Every frame it renders a segment 0.1 long across that line, at the start point if it is
 * the first child and at the end point otherwise.
 */
using System.Collections.Generic;
using UnityEngine;

public class CotationClosers : MonoBehaviour
{
    private LineRenderer m_ParentLine;
    private LineRenderer m_MyLine;
    public bool m_ImStart;

    private void Start()
    {
        m_ParentLine = transform.parent.GetComponent<LineRenderer>();
        m_MyLine = GetComponent<LineRenderer>();
        // Sibling order is read only once, so reordering the children later does not change which
        // end this tick marks.
        m_ImStart = transform.GetSiblingIndex() == 0 ? true : false;
    }

    private void Update()
    {
        // While the parent line does not hold exactly two points, the tick keeps its last
        // positions.
        if(m_ParentLine.positionCount == 2)
        {
            m_MyLine.positionCount = 2;
            Vector3 startPos = m_ParentLine.GetPosition(0);
            Vector3 endPos = m_ParentLine.GetPosition(1);
            var dir = (endPos - startPos).normalized;
            // This is the horizontal perpendicular to the line; for a line along +X it points
            // along +Z, and ±0.05 along it gives the 0.1-long tick.
            var cross = Vector3.Cross(dir, Vector3.up);
            List<Vector3> pos = new List<Vector3>();
            if (m_ImStart)
            {
                pos.Add(startPos + cross * .05f);
                pos.Add(startPos + -cross * .05f);
            }
            else
            {
                pos.Add(endPos + cross * .05f);
                pos.Add(endPos + -cross * .05f);
            }
            m_MyLine.SetPositions(pos.ToArray());
        }
    }
}
