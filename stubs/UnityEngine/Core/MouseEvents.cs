// Stand-in for Unity's mouse messages to scripts: each frame, before Update, a raycast from the main camera under the
// mouse sends OnMouseOver, OnMouseDown, OnMouseDrag, OnMouseUp and OnMouseUpAsButton to the collider's scripts.
namespace UnityEngine
{
    internal static class MouseEvents
    {
        private static GameObject s_Pressed;

        private static GameObject UnderMouse()
        {
            Camera cam = Camera.main;
            if (cam == null)
            {
                return null;
            }
            Ray ray = cam.ScreenPointToRay(Input.mousePosition);
            if (!Physics.Raycast(ray, out RaycastHit hit, cam.farClipPlane, cam.cullingMask & Physics.DefaultRaycastLayers))
            {
                return null;
            }
            Rigidbody body = hit.rigidbody;
            return body != null ? body.gameObject : hit.collider.gameObject;
        }

        private static void Notify(GameObject target, string message)
        {
            if (target == null)
            {
                return;
            }
            foreach (MonoBehaviour mb in target.GetComponents<MonoBehaviour>())
            {
                if (mb.isActiveAndEnabled && Messages.Has(mb, message))
                {
                    Messages.Invoke(mb, message);
                }
            }
        }

        internal static void Send()
        {
            GameObject hover = UnderMouse();
            // This stub never sends OnMouseEnter or OnMouseExit, which Unity sends when the mouse
            // moves onto or off an object's collider.
            Notify(hover, "OnMouseOver");
            if (Input.GetMouseButtonDown(0))
            {
                s_Pressed = hover;
                Notify(s_Pressed, "OnMouseDown");
            }
            else if (Input.GetMouseButton(0))
            {
                Notify(s_Pressed, "OnMouseDrag");
            }
            if (Input.GetMouseButtonUp(0) && s_Pressed != null)
            {
                GameObject pressed = s_Pressed;
                s_Pressed = null;
                Notify(pressed, "OnMouseUp");
                if (pressed == hover)
                {
                    Notify(pressed, "OnMouseUpAsButton");
                }
            }
        }
    }
}
