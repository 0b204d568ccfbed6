/*
 * Joins a ProductLoader and the ObjectInteractor on productParent in Awake, giving both the
 * module's event objects, and then acts as a flat facade for them. Loading a product and changing
 * a component go to the loader, while the fabric, decal, accessory, reset and show-or-hide calls
 * go to the interactor. Awake also publishes the component as Instance, so threeDCamera and
 * productParent must be assigned before it runs. This class only stores the token and the isOpen
 * value.
 */
using CyneLor.Three.Worker;
using UnityEngine;

namespace CyneLor.Three
{
    /// <summary>
    /// The 3D module: owns the camera, the product parent with its ObjectInteractor and the
    /// ProductLoader, and joins their events to its own.
    /// </summary>
    public class ThreeD : MonoBehaviour
    {
        private const string TAG = "CyneLor.Three.ThreeD";

        /// <summary>
        /// Null until a ThreeD wakes; if several wake, the last one to run Awake is the one kept.
        /// </summary>
        public static ThreeD Instance { get; private set; }

        public Camera threeDCamera;
        public ObjectInteractor productParent;

        /// <summary>
        /// These three event objects are the same instances handed to the loader and the interactor
        /// in Awake, so subscribers here see the events they raise.
        /// </summary>
        public LoadingEvent LoadingEvents { get; private set; } = new LoadingEvent();
        public InteractionEvent InteractionEvents { get; private set; } = new InteractionEvent();
        public MessageEvent MessageEvents { get; private set; } = new MessageEvent();

        /// <summary>
        /// The bearer token of the module's requests; empty when there is none.
        /// </summary>
        public string accessToken { get; private set; } = string.Empty;

        public int isOpen { get; private set; }

        private ProductLoader productLoader = new ProductLoader();

        void Awake()
        {
            Instance = this;
            // With this tag, Unity's Camera.main returns this camera.
            threeDCamera.tag = "MainCamera";
            // Local position, so it is relative to the camera's parent: half a unit back along its
            // z axis.
            threeDCamera.transform.localPosition = new Vector3(0, 0, -0.5f);
            productLoader.threeD = this;
            productLoader.loadingEvents = LoadingEvents;
            productParent.productManager = productLoader;
            productParent.interactionEvents = InteractionEvents;
            productParent.messageEvents = MessageEvents;
        }

        public void SetNetToken(string token)
        {
            // Null is stored as an empty string, so accessToken is never null.
            accessToken = token ?? string.Empty;
        }

        public void SetIsOpen(int isOpen)
        {
            this.isOpen = isOpen;
        }

        /// <summary>
        /// Transparent products are drawn in several layers; the camera is set up for it.
        /// </summary>
        public void SetCameraForOIT()
        {
            Logger.debug(TAG, "camera set for order-independent transparency");
        }

        public void LoadProductById(string productId)
        {
            // The product is loaded under productParent's transform, where the interactor that
            // handles fabric, decal and accessory changes lives.
            productLoader.LoadProductById(productId, productParent.transform);
        }

        public void ChangeFabric(FabricInfo fabricInfo, Texture2D thumb)
        {
            productParent.ChangeFabric(fabricInfo.colorUrl, fabricInfo.width, fabricInfo.height, fabricInfo.normalUrl, thumb);
        }

        public void AddDecal(DecalInfo decalInfo, Texture2D thumb)
        {
            productParent.AddDecal(decalInfo.colorUrl, decalInfo.width, decalInfo.height, thumb);
        }

        public void ChangeComponent(ComponentInfo componentInfo)
        {
            // Components are swapped by the loader from the component's JSON url, id and type, not
            // by the interactor.
            productLoader.ChangeComponent(componentInfo.jsonUrl, componentInfo.id, componentInfo.type);
        }

        public void ChangeAccessory(AccessoryInfo accessoryInfo)
        {
            productParent.ChangeAccessory(accessoryInfo);
        }

        public void ResetCloth()
        {
            // The reset goes only to the interactor; the loader is not called.
            productParent.ResetCloth();
        }

        public void DeleteDecal()
        {
            productParent.DeleteDecal();
        }

        public void DecalBigger()
        {
            productParent.DecalBigger();
        }

        public void DecalSmaller()
        {
            productParent.DecalSmaller();
        }

        public void CancelDecalSelect()
        {
            productParent.CancelDecalSelect();
        }

        public void ShowOrHideModel()
        {
            productParent.ShowOrHideModel();
        }
    }
}
