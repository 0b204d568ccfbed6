/*
 * Loads the latest products for the full list in one request, page 1 with a page size of 100
 * unless the navigation request carries a positive "total", and hands the result to the presenter;
 * a failure is only logged.
 */
using Karma;
using Karma.Metadata;
using CyneLor.Data;
using CyneLor.Net;
using CyneLor.Presenters;
using System;
using System.Collections.Generic;

namespace CyneLor.Controllers
{
    [Controller]
    public class HomeGroundMoreController : IController
    {
        public const string TAG = "CyneLor.Controllers.HomeGroundMoreController";

        private int _previewLatestProductsPageSize = 100;
        private int _previewLatestProductsPage = 1;

        public HomeGroundMorePresenter presenter { get; private set; }

        public void OnDestroy()
        {
        }

        public void PostConstructor(HomeGroundMorePresenter presenter)
        {
            this.presenter = presenter;
            IRequest request = this.presenter.container.Resolve<IRequest>();
            Dictionary<string, object> para = request.parameters;
            object total;
            // "total" must be a boxed int, because the cast unboxes it and throws for any other
            // type; e.g. total = 37 requests page 1 with 37 items, while 0 or a negative value
            // keeps the size at 100.
            if (para.TryGetValue("total", out total) && (int)total > 0)
                _previewLatestProductsPageSize = (int)total;

            string url = String.Format(HttpApi.Instance.getLatestProductsUrl, this._previewLatestProductsPage, this._previewLatestProductsPageSize);
            LatestProductsModel.DecodeByUrl(url, this.OnGetLatestProductsSuccess, this.OnGetLatestProductsFail);
        }

        private void OnGetLatestProductsFail(string error)
        {
            Logger.error(TAG, "getLatestProducts failed: {0}", error);
        }

        private void OnGetLatestProductsSuccess(LatestProductsModel data)
        {
            Logger.debug(TAG, "getLatestProducts success.", data);
            presenter.FillLatestProductList(data);
        }
    }
}
