// Stand-in for Unity's event system (UnityEngine.EventSystems): the scene's EventSystem becomes
// current when enabled. There is no UI hit-testing, so no pointer is ever over the UI.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour { }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }

        void OnEnable() => current = this;
        void OnDisable() { if (current == this) current = null; }

        public bool IsPointerOverGameObject() => false;

        /// <summary>Finds nothing: no raycasters are modelled.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) { }
    }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }
        public Vector2 position { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }
}
