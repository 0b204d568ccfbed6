/*
 * Presenter for the "HomeGroundMore" route that shows a grid of latest products and opens a
 * product's detail page when one is tapped. After injection it sizes the grid to fill the canvas
 * height left over by its parent, hooks the back button to router history, and hides the item
 * template. Only then is the controller initialised. FillLatestProductList pushes model data into
 * the grid, and OnClickLatestProductListItem turns a tapped item into a ProductDetail navigation
 * with its product id.
 */
using System.Collections.Generic;
using Karma;
using Karma.Metadata;
using CyneLor.Controllers;
using CyneLor.Data;
using LorneTor.AppMain;
using UnityEngine;
using Zenject;
using NSUListView;
using UnityEngine.UI;
using CyneLor.Localization;

namespace CyneLor.Presenters
{
    [Presenter ("HomeGroundMore", "master", ScreenOrientation.Landscape)]
    public class HomeGroundMorePresenter : MVCPresenter
    {
        public const string TAG = "CyneLor.Presenters.HomeGroundMorePresenter";

        public const string view = "HomeGroundMore";

        public IRouter router{ get; private set;}

        public MVCPresenter app{ get; private set;}

        public DiContainer container{ get; private set;}

        public HomeGroundMoreController controller{ get; private set;}

        [Header("標題列")]
        public Button backButton;

        [Header("Latest Product Grid List View")]
        public UGridListView latestListView;

        public override void OnPresenterDestroy ()
        {

        }

        [Inject]
        public void PostConstructor (IRouter router, ICApp app,
                                     DiContainer container, HomeGroundMoreController controller)
        {
            this.router = router;
            this.app = (MVCPresenter)app;
            this.container = container;
            this.controller = controller;

            // calc latestListView size
            CalculateListViewSize ();

            // Add button Listener
            backButton.onClick.AddListener (() => {
                this.router.Back ();
            });

            latestListView.itemPrefab.SetActive(false);

            controller.PostConstructor (this);
        }

        void CalculateListViewSize ()
        {
            var rect = latestListView.GetComponent<RectTransform> ();
            // The canvas is found by absolute path; if no object exists at that path, Find returns
            // null and this line throws.
            float totalHeight = GameObject.Find ("/App/RootCanvas").GetComponent<RectTransform> ().sizeDelta.y;

            var parentRect = rect.parent.GetComponent<RectTransform> ();
            totalHeight -= parentRect.rect.height;

            // Example: a canvas 1080 tall and a parent 180 tall give the grid a height of 1080 -
            // 180 = 900.
            rect.SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, totalHeight);
        }

        // 最新产品项被点击后，跳转到产品详情页
        public void OnClickLatestProductListItem (LatestProductListItemView item)
        {
            var parameters = new Dictionary<string, object> ();
            // These are the same two keys, with the same value for is_open, that
            // SeriesProductListItemView sends to the ProductDetail route.
            parameters.Add ("product_id", item.data.id);
            parameters.Add ("is_open", 1);
            router.GoTo ("ProductDetail", parameters);
        }

        public void FillLatestProductList (LatestProductsModel data)
        {
            // A null model clears the grid with an empty list rather than leaving the previous
            // products on screen.
            if (data == null) {
                latestListView.SetData (new List<object> ());
            } else {
                // ConvertAll builds a List<object> because SetData takes untyped items; each
                // element is still the original product model.
                var listData = data.allProducts.ConvertAll<object> (item=>{
                    return item;
                });

                latestListView.SetData (listData);
            }
        }

    }
}
