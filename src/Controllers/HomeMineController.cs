/*
 * Drives the recommendation page. On construction it requests the recommendation data. When the
 * data arrives it selects the first supplier, which resets the style-type choice and makes the
 * presenter redraw the supplier, type and product lists. The selection and keyword state sit in
 * read-only properties that the presenter reads back while it rebuilds its lists.
 * FilterByStyleType and FilterBySearchKeyword are lazy filters the presenter can chain over a
 * supplier's products, and each returns its input unchanged when its criterion is unset.
 */
using Karma;
using Karma.Metadata;
using CyneLor.Data;
using CyneLor.Net;
using CyneLor.Presenters;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CyneLor.Controllers
{
    /// <summary>
    /// 推荐页面控制器
    /// </summary>
    [Controller]
    public class HomeMineController : IController
    {
        public const string TAG = "CyneLor.Controllers.HomeMineController";

        /// <summary>
        /// 页面对象
        /// </summary>
        public HomeMinePresenter presenter { get; private set; }

        /// <summary>
        /// 目前选中的供应商Id
        /// </summary>
        public int currentSelectedSupplierId { get; private set; }

        /// <summary>
        /// 当前选中的服装类型Cid
        /// </summary>
        public int currentSelectedStyleTypeCid { get; private set; }

        /// <summary>
        /// 当前关键词搜索输入框中的关键词
        /// </summary>
        public string currentSearchKeyword { get; private set; }

        /// <summary>
        /// 当前推荐产品数据
        /// </summary>
        public RecommendModel recommendModel { get; private set; }

        public void OnDestroy()
        {
        }

        public void PostConstructor(HomeMinePresenter presenter)
        {
            // The presenter is stored before the request is sent, because the success callback
            // discards the response while presenter is null.
            this.presenter = presenter;

            // 发送获取推荐的请求
            var url = string.Format(HttpApi.Instance.getRecommend, string.Empty);
            // Formatting with an empty string leaves any placeholder in the getRecommend pattern
            // blank.
            RecommendModel.DecodeByUrl(url, OnGetRecommendSuccess, OnGetRecommendFail);
        }

        /// <summary>
        /// 获得当前推荐数据的请求失败
        /// </summary>
        private void OnGetRecommendFail(string error)
        {
            Logger.error(TAG, "get recommend failed: " + error);
        }

        /// <summary>
        /// 获得当前推荐数据的请求成功
        /// </summary>
        private void OnGetRecommendSuccess(RecommendModel data)
        {
            Logger.debug(TAG, "get recommend success.");

            // Without a presenter the response is dropped and recommendModel stays null, so
            // OnEditSearchKeyword keeps ignoring input.
            if (presenter == null)
            {
                return;
            }

            recommendModel = data;
            // With no suppliers nothing is selected and none of the lists is refreshed.
            if (recommendModel.suppliers.Count > 0)
            {
                OnSelectSupplier(recommendModel.suppliers[0].id);
            }
        }

        /// <summary>
        /// 选中供应商时类回调方法
        /// </summary>
        public void OnSelectSupplier(int supplierId)
        {
            if (currentSelectedSupplierId == supplierId)
            {
                return;
            }
            currentSelectedSupplierId = supplierId;

            presenter.RefreshSupplierListView();
            presenter.ShowCurrentSelectedSupplier();

            // 重置服装类型选择状态
            OnSelectStyleType(0, true);
        }

        /// <summary>
        /// 选择服装类型的回调方法
        /// </summary>
        public void OnSelectStyleType(int styleTypeCid, bool forceUpdate = false)
        {
            // forceUpdate lets OnSelectSupplier redraw even when the type is already 0. For
            // example, switching supplier while "all types" (0) is selected still rebuilds the
            // product list for the new supplier.
            if (currentSelectedStyleTypeCid == styleTypeCid && !forceUpdate)
            {
                return;
            }
            // The cid is set before the refreshes because the presenter reads it back through
            // FilterByStyleType while rebuilding the lists.
            currentSelectedStyleTypeCid = styleTypeCid;

            presenter.RefreshStyleTypeListView();
            presenter.RefreshRecommendProductListView();
        }

        /// <summary>
        /// 搜索关键词输入框内容变化的回调方法
        /// </summary>
        public void OnEditSearchKeyword(string keyword)
        {
            // Typing is ignored until the recommendation data has arrived, and in that case the
            // keyword is not recorded either.
            if (recommendModel == null)
            {
                return;
            }
            currentSearchKeyword = keyword;

            // 搜索方式：
            //   1. 搜索结果过滤出当前供应商的产品
            //   2. 搜索结果过滤出搜索关键词指定类型的服装
            //   3. 搜索结果过滤出名字中包含关键词的产品
            presenter.RefreshRecommendProductListView();
        }

        /// <summary>
        /// 搜索出当前类型的产品
        /// </summary>
        public IEnumerable<ProductModel> FilterByStyleType(IEnumerable<ProductModel> products)
        {
            // A cid of 0 means no type filter, so every product passes through.
            if (currentSelectedStyleTypeCid == 0)
            {
                return products;
            }
            else
            {
                // This is a deferred Where that compares each product's gender with the cid. The
                // lambda reads the property, so the cid used is the one selected when the
                // presenter enumerates, not the one selected when the filter was built.
                return products.Where(x => x.gender == currentSelectedStyleTypeCid);
            }
        }

        /// <summary>
        /// 选出名字中包含输入框中关键词的项目
        /// </summary>
        public IEnumerable<ProductModel> FilterBySearchKeyword(IEnumerable<ProductModel> products)
        {
            // A null or empty keyword disables this filter.
            if (string.IsNullOrEmpty(currentSearchKeyword))
            {
                return products;
            }

            // 目前只有名字中的关键词
            // Matches case-insensitively anywhere in the name, e.g. the keyword "coat" keeps "Wool
            // Coat". Like the type filter, it is evaluated lazily.
            return products.Where(x => x.name.IndexOf(currentSearchKeyword, StringComparison.OrdinalIgnoreCase) >= 0);
        }
    } // end of class HomeMineController
} // end of namespace CyneLor.Controllers
