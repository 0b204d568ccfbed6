/*
 * Builds the home ground screen. After injection supplies the router, app, container and
 * controller, PostConstructor sizes the series list, wires the tab buttons, the show-more button
 * and the login dialog buttons, and then hands itself to the controller. The controller pushes
 * data back through FillRecommendLatestProducts, FillSeriesListView and FillIndexThumbsContent.
 * The recommend row clones a hidden template child once per product, while the series list and the
 * carousel build their own items from the data they are given. Update runs every frame and copies
 * the series content's scroll position onto the banner.
 */
using System;
using System.Collections.Generic;
using Karma.Metadata;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using NSUListView;
using CyneLor.Data;
using System.Linq;
using DG.Tweening;
using Karma;
using CyneLor.Net;
using CyneLor.Localization;
using CyneLor;


namespace CyneLor.Presenters
{
    [Presenter("HomeGround", "master", ScreenOrientation.Portrait)]
    public class HomeGroundPresenter : MVCPresenter
    {
        public const string TAG = "CyneLor.Presenters.HomeGroundPresenter";
        public const string view = "HomeGround";
        public TextAsset testGetSeriesResult;
        public USimpleDiffSizeListView seriesListView;
        /// <summary>
        /// Moved every frame to the series content's anchoredPosition, so it scrolls together with
        /// the list.
        /// </summary>
        public RectTransform seriesListViewBanner;
        public ScrollRect seriesListViewScrollRect;
        /// <summary>
        /// PostConstructor copies this into the static SeriesProductListItemPool.Instance, so it
        /// must be assigned in the scene before injection runs.
        /// </summary>
        public SeriesProductListItemPool seriesProductListItemPool;

        /// <summary>
        /// Template row that stays as a hidden child of the recommend content.
        /// FillRecommendLatestProducts clones it for each product and skips it when clearing old
        /// rows.
        /// </summary>
        public GameObject recommendListViewPrefab;
        public ScrollRect recommendListViewScrollRect;
        public Button recommendShowMoreButton;

        public Button mineTabButton;
        public Button messageButton;
        public Button cartButton;
        public Button accountButton;

        /// <summary>
        /// Shown and hidden through ShowNeedLoginDialog. Its OK button routes to Login and its
        /// cancel button hides it.
        /// </summary>
        public GameObject needLoginDialog;
        public Button needLoginDialogCancelButton;
        public Button needLoginDialogOKButton;

        public Carousel indexThumbsCarousel;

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
        public CyneLor.Controllers.HomeGroundController controller
        {
            get;
            private set;
        }
        #endregion

        public override void OnPresenterDestroy()
        {
        }

        /// <summary>
        /// Injection entry point. The static pool and the list layout are set up first, then every
        /// listener is added, and the controller's PostConstructor runs last.
        /// </summary>
        [Inject]
        public void PostConstructor(Karma.IRouter router, ICApp app, DiContainer container, CyneLor.Controllers.HomeGroundController controller)
        {
            this.router = router;
            this.app = (Karma.MVCPresenter)app;
            this.container = container;
            this.controller = controller;
            SeriesProductListItemPool.Instance = seriesProductListItemPool;
            CalculateListViewSize();
            // Hides the template so it never shows as a row itself; each clone is activated after
            // it has been filled.
            recommendListViewPrefab.SetActive(false);
            //查看热推荐产品
            recommendShowMoreButton.onClick.AddListener(() => {
                var routeData = new Dictionary<string, object>();
                // latestProductsModel is read when the button is clicked, not when the listener is
                // added, so the route gets the latest total.
                routeData.Add("total", controller.latestProductsModel.total);
                router.GoTo("HomeGroundMore", routeData);
            });
            //底部tab切换
            mineTabButton.onClick.AddListener(()=>{
                controller.CheckGoTo("HomeMine");
            });
            messageButton.onClick.AddListener(()=>{
                controller.CheckGoTo("Message");
            });
            cartButton.onClick.AddListener(()=>{
                controller.CheckGoTo("Cart");
            });
            accountButton.onClick.AddListener(()=>{
                controller.CheckGoTo("Mine");
            });
            //未登录时，点击需要登录页面显示的弹窗
            needLoginDialogCancelButton.onClick.AddListener(()=>{
                ShowNeedLoginDialog(false);
            });
            needLoginDialogOKButton.onClick.AddListener(()=>{
                router.GoTo("Login", null, null, null, false);
            });
            //controller的回调
            controller.PostConstructor(this);
        }

        public void ShowNeedLoginDialog(bool show)
        {
            needLoginDialog.SetActive(show);
        }

        /// <summary>
        /// Sets the series viewport to the root canvas size, adding the parent's y size. For a
        /// canvas sizeDelta of (1080, 1920) and a parent sizeDelta.y of -300, the viewport becomes
        /// (1080, 1620). It needs an object at /App/RootCanvas to exist in the scene.
        /// </summary>
        private void CalculateListViewSize()
        {
            var viewportTrans = seriesListView.GetComponent<RectTransform>();
            var viewTrans = viewportTrans.parent.GetComponent<RectTransform>();
            Logger.debug(TAG, "{0}", viewTrans.sizeDelta);
            var sizeDelta = GameObject.Find("/App/RootCanvas").GetComponent<RectTransform>().sizeDelta;
            sizeDelta.y += viewTrans.sizeDelta.y;
            viewportTrans.sizeDelta = sizeDelta;
        }

        /// <summary>
        /// Destroys every child of parent except those in excludes, which are compared by
        /// reference. Destroy is deferred until the end of the frame, so childCount and the child
        /// indexes stay stable while the loop runs.
        /// </summary>
        private void ClearChilds(Transform parent, params Transform[] excludes)
        {
            for (int i = 0; i < parent.childCount; i++)
            {
                Transform child = parent.GetChild(i);
                if (Array.Exists(excludes, t => t == child))
                    continue;

                GameObject.Destroy(child.gameObject);
            }
        }

        public void FillRecommendLatestProducts(LatestProductsModel data)
        {
            // Removes the rows left by any earlier fill but keeps the template, so repeated calls
            // do not pile up rows.
            ClearChilds(recommendListViewScrollRect.content, recommendListViewPrefab.transform);
            //决定是否显示“查看更多”按钮
            var showMoreButton = data.total > data.perPage;
            recommendShowMoreButton.gameObject.SetActive(showMoreButton);
            for (int i = 0; i < data.allProducts.Count; i++)
            {
                var product = data.allProducts[i];
                var go = GameObject.Instantiate(recommendListViewPrefab, recommendListViewScrollRect.content);
                FillSingleRecommendLatestProduct(go, product);
                go.SetActive(true);
            }
        }

        /// <summary>
        /// Fills one cloned row: title, price text, a thumbnail loaded asynchronously, and a click
        /// handler that opens ProductDetail. The row must have children named Image, Title and
        /// Price.
        /// </summary>
        private void FillSingleRecommendLatestProduct(GameObject go, ProductModel product)
        {
            var button = go.GetComponent<Button>();
            var image = go.transform.Find("Image").GetComponent<Image>();
            var title = go.transform.Find("Title").GetComponent<Text>();
            var price = go.transform.Find("Price").GetComponent<Text>();
            title.text = product.name;
            if (string.IsNullOrEmpty(product.priceUnit))
            {
                Logger.warn(TAG, "缺失货币单位，将使用默认货币单位￥");
                // This format skips argument 0, so the price follows a fixed ￥ sign. For example,
                // a price of 99 shows as ￥99.
                price.text = string.Format("￥{1}", product.priceUnit, product.price);
            }
            else
            {
                price.text = string.Format("{0}{1}", product.priceUnit, product.price);
            }
            HttpServerManager.Instance.GetTexture(product.thumbUrl, (tex) =>
            {
                // A later fill may destroy the row before the texture arrives. Unity's null check
                // on image then drops the result.
                if (tex == null || image == null)
                {
                    return;
                }
                // The sprite covers the whole texture, with its pivot at the centre.
                image.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
            });
            // Removes any listeners already on the button, so a click runs only this product's
            // handler.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() => {
                var routeData = new Dictionary<string, object>();
                routeData.Add("product_id", product.id);
                routeData.Add("is_open", 1);
                router.GoTo("ProductDetail",routeData);
            });
        }

        public void FillSeriesListView(SeriesModel data)
        {
            //这么做是为了传入指定的类型，ConvertAll推断的类型不是我们要的
            List<object> items = data.allSeries.ConvertAll<object>((item)=>{
                return item;
            });
            seriesListView.SetData(items);
        }

        void Update()
        {
            //让Banner跟随Series滚动
            MoveBannerToFollowSeriesListView();
        }

        /// <summary>
        /// 让Banner跟随SeriesListView的滚动
        /// NSUListView无法滚动暂时隐藏的GameObject。
        /// 这里使用简单粗暴的方式，让GameObject保持active，
        /// 然后把GameObject移动到Viewport之外，用mask来隐藏它。
        /// </summary>
        void MoveBannerToFollowSeriesListView()
        {
            // Skips the copy while the scroll rect has no content assigned.
            if (seriesListViewScrollRect.content != null)
            {
                seriesListViewBanner.anchoredPosition = seriesListViewScrollRect.content.anchoredPosition;
            }
        }

        /// <summary>
        /// Gives the carousel the thumbnail count and a callback that receives an index and an
        /// item. The callback loads that thumbnail and sets it on the item's Image, but only if the
        /// texture, the item and the Image all exist.
        /// </summary>
        public void FillIndexThumbsContent(IndexThumbsModel data)
        {
            indexThumbsCarousel.SetData(data.allThumbs.Count, (index, item)=>{
                HttpServerManager.Instance.GetTexture(data.allThumbs[index].thumbUrl, (tex) =>
                {
                    if (tex == null || item == null)
                    {
                        return;
                    }
                    var image = item.GetComponent<Image>();
                    if (image == null)
                    {
                        return;
                    }
                    image.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                });
            });
        }
    }
}
