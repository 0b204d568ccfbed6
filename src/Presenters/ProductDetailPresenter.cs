/*
 * Presents the landscape 3D customisation page. Zenject injection calls PostConstructor, which
 * stores the router, app, container and controller, wires the buttons to the 3D module and the
 * controller, shows the fabric list, and then hands the presenter to the controller. After that
 * the controller drives the view through the Fill methods, ShowWaitingMask and ShowErrorToast, and
 * list clicks come back through the OnClick methods. ShowList keeps at most one of the four item
 * lists active, and filling the component or accessory list also brings that list to the front.
 * Destroying the page passes the teardown on to the controller.
 */
using System.Collections.Generic;
using CyneLor.Controllers;
using CyneLor.Data;
using CyneLor.ReactNativeInterop;
using CyneLor.Three;
using JsonFx.Json;
using Karma;
using Karma.Metadata;
using NSUListView;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace CyneLor.Presenters
{
    /// <summary>
    /// 产品详情页面：3D模型定制
    /// </summary>
    [Presenter("ProductDetail", "master", ScreenOrientation.Landscape)]
    public class ProductDetailPresenter : MVCPresenter
    {
        public const string TAG = "CyneLor.Presenters.ProductDetailPresenter";
        public const string view = "ProductDetail";

        public ThreeD threeDModule;

        /// <summary>
        /// 分类列表：面料、贴花、部件类型、辅料类型
        /// </summary>
        public USimpleDiffSizeListView opTypeListView;
        public UGridListView fabricListView;
        public UGridListView decalListView;
        public UGridListView componentListView;
        public UGridListView accessoryListView;

        public GameObject waitingMask;

        public Button backButton;
        public Button resetButton;
        public Button deleteDecalButton;
        public Button decalBiggerButton;
        public Button decalSmallerButton;
        public Button cancelDecalButton;
        public Button showOrHideModelButton;

        #region properties
        public Karma.IRouter router
        {
            get;
            private set;
        }
        public Karma.MVCPresenter app
        {
            get;
            private set;
        }
        public DiContainer container
        {
            get;
            private set;
        }
        public ProductDetailController controller
        {
            get;
            private set;
        }
        #endregion

        /// <summary>
        /// controller is null only if PostConstructor never ran, so a page destroyed before
        /// injection skips the controller teardown.
        /// </summary>
        public override void OnPresenterDestroy()
        {
            if (controller != null)
            {
                controller.OnDestroy();
            }
        }

        /// <summary>
        /// Every button field is dereferenced here, so all of them must already be assigned on the
        /// view before Zenject injects.
        /// </summary>
        [Inject]
        public void PostConstructor(Karma.IRouter router, ICApp app, DiContainer container, ProductDetailController controller)
        {
            this.router = router;
            // The cast throws InvalidCastException if the bound ICApp is not an MVCPresenter; App,
            // which the root container binds as ICApp, derives from MVCPresenter.
            this.app = (Karma.MVCPresenter)app;
            this.container = container;
            this.controller = controller;

            // The lambdas read the stored properties, not the parameters, so they use whatever the
            // presenter holds when the button is clicked.
            backButton.onClick.AddListener(() =>
            {
                // 通知ReactNative产品详情页已关闭
                UnityMessageManager.Instance.SendMessageToRN(JsonWriter.Serialize(new U2R_ProductDetailIsClosed()));
                this.router.Back();
            });
            resetButton.onClick.AddListener(() =>
            {
                this.controller.ResetThreeDModel();
            });
            deleteDecalButton.onClick.AddListener(() => threeDModule.DeleteDecal());
            decalBiggerButton.onClick.AddListener(() => threeDModule.DecalBigger());
            decalSmallerButton.onClick.AddListener(() => threeDModule.DecalSmaller());
            cancelDecalButton.onClick.AddListener(() => threeDModule.CancelDecalSelect());
            showOrHideModelButton.onClick.AddListener(() => threeDModule.ShowOrHideModel());

            // The fabric list is made the visible one before the controller receives the
            // presenter, so fabric is the default when the controller starts filling lists.
            ShowList(fabricListView);
            controller.PostConstructor(this);
        }

        /// <summary>
        /// Shows one of the fabric, decal, component and accessory lists and hides the others.
        /// </summary>
        private void ShowList(IUListView list)
        {
            // each == list compares references, so a list that is not one of these four leaves all
            // of them hidden.
            foreach (var each in new IUListView[] { fabricListView, decalListView, componentListView, accessoryListView })
            {
                each.gameObject.SetActive(each == list);
            }
        }

        private static List<object> ToItems<T>(List<T> data)
        {
            // Null becomes an empty list so SetData never gets null; otherwise ConvertAll copies
            // into a new List<object>, e.g. a list of two models gives two object entries in the
            // same order.
            return data == null ? new List<object>() : data.ConvertAll<object>(x => x);
        }

        public void FillOpTypeListView(List<object> data)
        {
            // A null category list is shown as an empty one rather than passed on.
            opTypeListView.SetData(data ?? new List<object>());
        }

        public void FillFabricListView(FabricsModel data)
        {
            // A null model and a model with null allFabrics both give an empty list; this fill
            // leaves the visible list unchanged.
            fabricListView.SetData(ToItems(data == null ? null : data.allFabrics));
        }

        public void FillDecalListView(DecalsModel data)
        {
            decalListView.SetData(ToItems(data == null ? null : data.allDecals));
        }

        public void FillComponentListView(List<ComponentModel> data)
        {
            componentListView.SetData(ToItems(data));
            // Unlike the fabric and decal fills, this fill also switches the view to the component
            // list.
            ShowList(componentListView);
        }

        public void FillAccessoryListView(List<AccessoryModel> data)
        {
            accessoryListView.SetData(ToItems(data));
            ShowList(accessoryListView);
        }

        /// <summary>
        /// Dispatches on the runtime type: fabric and decal categories only switch the visible
        /// list, component and accessory types go to the controller, and any other implementation
        /// is ignored.
        /// </summary>
        public void OnClickOpTypeListItem(IOpTypeListItemData data)
        {
            if (data is OpTypeFabric)
            {
                ShowList(fabricListView);
            }
            else if (data is OpTypeDecal)
            {
                ShowList(decalListView);
            }
            else if (data is ComponentTypeModel)
            {
                controller.OnChooseComponentType((ComponentTypeModel)data);
            }
            else if (data is AccessoryTypeModel)
            {
                controller.OnChooseAccessoryType((AccessoryTypeModel)data);
            }
        }

        public void OnClickFabricListItem(FabricListItemView item)
        {
            // The item's thumbnail texture goes along with its data so the controller can pass it
            // on.
            controller.ChangeFabric(item.data, item.thumbTexture);
        }

        public void OnClickDecalListItem(DecalListItemView item)
        {
            controller.AddDecal(item.data, item.thumbTexture);
        }

        public void OnClickComponentListItem(ComponentListItemView item)
        {
            controller.ChangeComponent(item.data);
        }

        public void OnClickAccessoryListItem(AccessoryListItemView item)
        {
            controller.ChangeAccessory(item.data);
        }

        public void ShowWaitingMask(bool visible)
        {
            waitingMask.SetActive(visible);
        }

        public void ShowErrorToast(string message)
        {
            // The toast goes over this page's other children and is destroyed after 3 seconds.
            Utils.ShowToastUI(message, transform, 3);
        }
    }
}
