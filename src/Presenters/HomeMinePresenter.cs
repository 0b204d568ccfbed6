/*
 * Drives the home mine screen. The user picks a supplier from a sliding panel, narrows that
 * supplier's products by search keyword and style type, and opens a product's detail page.
 * PostConstructor sizes the two lists against the root canvas, wires the tab, panel and search
 * controls, and then hands itself to the controller. The Refresh and Show methods read the
 * controller's model and selected supplier id back to fill the supplier list, the style type list,
 * the product grid and the supplier name. Item views call the OnClick methods, which forward to
 * the controller or route to ProductDetail.
 */
using System.Collections.Generic;
using Karma.Metadata;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using NSUListView;
using CyneLor.Data;
using DG.Tweening;
using Karma;
using CyneLor.Net;
using CyneLor.Localization;
using CyneLor;


namespace CyneLor.Presenters
{
    [Presenter("HomeMine", "master", ScreenOrientation.Portrait)]
    public class HomeMinePresenter : MVCPresenter
    {
        public const string TAG = "CyneLor.Presenters.HomeMinePresenter";
        public const string view = "HomeMine";

        public Button groundTabButton;
        public Button messageButton;
        public Button cartButton;
        public Button accountButton;

        public RectTransform supplierPanel;
        /// <summary>
        /// The part of the panel that slides. ShowSupplierPanel and HideSupplierPanel animate its
        /// anchored position.
        /// </summary>
        public RectTransform supplierPanelContent;
        public Button supplierPanelCloseButton;
        public USimpleListView supplierListView;

        public Button currentSelectedSupplierButton;
        public Text currentSelectedSupplierName;

        public USimpleListView styleTypeListView;
        public InputField searchKeywordInputField;

        public UGridListView recommendProductListView;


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
        public CyneLor.Controllers.HomeMineController controller
        {
            get;
            private set;
        }
        #endregion

        public override void OnPresenterDestroy()
        {
        }

        /// <summary>
        /// The tab buttons call router.GoTo directly rather than going through the controller.
        /// </summary>
        [Inject]
        public void PostConstructor(Karma.IRouter router, ICApp app, DiContainer container, CyneLor.Controllers.HomeMineController controller)
        {
            this.router = router;
            this.app = (Karma.MVCPresenter)app;
            this.container = container;
            this.controller = controller;
            CalculateListViewSize();

            groundTabButton.onClick.AddListener(() => {
                router.GoTo("HomeGround");
            });
            messageButton.onClick.AddListener(() => {
                router.GoTo("Message");
            });
            cartButton.onClick.AddListener(() => {
                router.GoTo("Cart");
            });
            accountButton.onClick.AddListener(() => {
                router.GoTo("Mine");
            });

            supplierPanelCloseButton.onClick.AddListener(()=>{
                HideSupplierPanel();
            });
            currentSelectedSupplierButton.onClick.AddListener(()=>{
                ShowSupplierPanel();
            });

            // Every change to the search text, each keystroke included, is passed to the
            // controller.
            searchKeywordInputField.onValueChanged.AddListener((s) =>
            {
                controller.OnEditSearchKeyword(s);
            });

            controller.PostConstructor(this);
        }

        /// <summary>
        /// Called by a product item view. It opens ProductDetail with only the product id, without
        /// the is_open entry that the home ground rows add.
        /// </summary>
        public void OnClickRecommendProductListItem(RecommendProductListItemView item)
        {
            var productId = item.data.id;
            var routeData = new Dictionary<string, object>();
            routeData.Add("product_id", productId);
            router.GoTo("ProductDetail", routeData);
        }

        public void OnClickSupplierListItem(SupplierListItemView item)
        {
            // The panel starts sliding out before the controller handles the new supplier id.
            HideSupplierPanel();
            var supplierId = item.data.id;
            controller.OnSelectSupplier(supplierId);
        }

        /// <summary>
        /// Rebuilds the grid from the selected supplier's products. The keyword filter runs first,
        /// then the style type filter runs on its result, and the outcome is copied into an object
        /// list for the grid. The supplier is looked up by controller.currentSelectedSupplierId on
        /// each call.
        /// </summary>
        public void RefreshRecommendProductListView()
        {
            var supplier = controller.recommendModel.suppliers.Find(x=>x.id == controller.currentSelectedSupplierId);
            //根据搜索关键字过滤产品列表
            var afterSearch = controller.FilterBySearchKeyword(supplier.products);
            //根据款式类型过滤产品列表
            var afterFilter = controller.FilterByStyleType(afterSearch);
            //为recommendProductListView准备数据集合
            var items = new List<object>();
            foreach (var p in afterFilter)
            {
                items.Add(p);
            }
            recommendProductListView.SetData(items);
        }

        /// <summary>
        /// Lists the selected supplier's style types, with an extra localized "all" entry at index
        /// 0. That entry has cid 0 and an empty children list, so the list always has at least one
        /// item.
        /// </summary>
        public void RefreshStyleTypeListView()
        {
            var supplier = controller.recommendModel.suppliers.Find(x=>x.id == controller.currentSelectedSupplierId);
            var items = supplier.styleTypeCategory.ConvertAll<object>(x=>x);
            var allItem = new RecommendStyleTypeModel();
            allItem.children = new List<RecommendStyleTypeModel>();
            allItem.cid = 0;
            allItem.name = LanguageManager.Instance.FindText("home.mine.style_type_category_all");
            items.Insert(0, allItem);
            styleTypeListView.SetData(items);
        }

        public void OnClickStyleTypeListItem(StyleTypeListItemView item)
        {
            var cid = item.data.cid;
            // The "all" entry sends cid 0 here.
            controller.OnSelectStyleType(cid, false);
        }

        private void CalculateListViewSize()
        {
            var rootCanvas = GameObject.Find("/App/RootCanvas");
            var canvasSize = rootCanvas.GetComponent<RectTransform>().sizeDelta;
            var maxHeight = canvasSize.y;
            // Keeps the gap between 1920 and the list's current sizeDelta height, then sets the
            // list to the canvas height minus that gap. With a canvas height of 2340 and a list
            // sizeDelta.y of 1500, the gap is 420 and the new height is 1920.
            var supplierListViewHasVerticalScrollHeight = 1920f - supplierListView.GetComponent<RectTransform>().sizeDelta.y;
            var height = maxHeight - supplierListViewHasVerticalScrollHeight;
            supplierListView.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);

            //计算recommendProductListView的高度
            var recommendProductListViewHasVerticalScrollHeight = 1920f - recommendProductListView.GetComponent<RectTransform>().sizeDelta.y;
            var recommendProductListViewHeight = maxHeight - recommendProductListViewHasVerticalScrollHeight;
            recommendProductListView.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, recommendProductListViewHeight);
        }

        /// <summary>
        /// Activates the close button but keeps it non-interactable during the half-second slide to
        /// x = 0. This prevents a hide from starting mid-animation; the button becomes clickable
        /// when the tween completes.
        /// </summary>
        private void ShowSupplierPanel()
        {
            supplierPanelCloseButton.gameObject.SetActive(true);
            supplierPanelCloseButton.interactable = false;
            supplierPanelContent.DOAnchorPos3D(new Vector3(0,0,0), 0.5f).OnComplete(()=>{
                supplierPanelCloseButton.interactable = true;
            });
        }
        /// <summary>
        /// Disables the close button at once, slides the content to x = -1080 over half a second,
        /// and deactivates the button when the tween completes.
        /// </summary>
        private void HideSupplierPanel()
        {
            supplierPanelCloseButton.interactable = false;
            supplierPanelContent.DOAnchorPos3D(new Vector3(-1080,0,0), 0.5f).OnComplete(()=>{
                supplierPanelCloseButton.gameObject.SetActive(false);
            });
        }

        public void RefreshSupplierListView()
        {
            // Boxes each supplier as an object, in model order, for the list view.
            var items = controller.recommendModel.suppliers.ConvertAll(x=>(object)x);
            supplierListView.SetData(items);
        }
        /// <summary>
        /// If no supplier matches the selected id, the previous name stays on screen.
        /// </summary>
        public void ShowCurrentSelectedSupplier()
        {
            var supplierId = controller.currentSelectedSupplierId;
            var supplier = controller.recommendModel.suppliers.Find(x=>x.id == supplierId);
            if (supplier != null)
            {
                currentSelectedSupplierName.text = supplier.name;
            }
        }
    }
}
