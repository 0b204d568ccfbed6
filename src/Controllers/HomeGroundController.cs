/*
 * Loads the home screen's data: PostConstructor resolves AccessTokenService from the presenter's
 * container and starts three requests, for series, index thumbnails and the first page of latest
 * products. Each success callback hands its model to a matching presenter fill method, while each
 * failure is only logged, so one failed request does not stop the other sections from filling.
 * CheckGoTo gates navigation on a stored access token and relies on accessTokenService having been
 * resolved in PostConstructor.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Karma;
using Karma.Metadata;
using CyneLor.Presenters;
using CyneLor.Data;
using CyneLor.Net;
using CyneLor.Services;

namespace CyneLor.Controllers
{
    [Controller]
    public class HomeGroundController : IController
    {
        public const string TAG = "CyneLor.Controllers.HomeGroundController";
        /// <summary>
        /// The preview asks for page 1 with 4 items; page and size are the first and second format
        /// arguments of getLatestProductsUrl.
        /// </summary>
        private int _previewLatestProductsPageSize = 4;
        private int _previewLatestProductsPage = 1;

        /// <summary>
        /// Holds the last successful latest-products result and stays null until that request
        /// succeeds.
        /// </summary>
        public LatestProductsModel latestProductsModel { get; private set; }
        public HomeGroundPresenter presenter { get; private set; }
        public AccessTokenService accessTokenService { get; private set; }

        public void OnDestroy()
        {
        }

        public void PostConstructor(HomeGroundPresenter presenter)
        {
            this.presenter = presenter;
            accessTokenService = presenter.container.Resolve<AccessTokenService>();
            SeriesModel.DecodeByUrl(HttpApi.Instance.getSeriesUrl, this.OnGetSeriesSuccess, this.OnGetSeriesFail);
            IndexThumbsModel.DecodeByUrl(HttpApi.Instance.getIndexThumbsUrl, this.OnGetIndexThumbsSuccess, this.OnGetIndexThumbsFail);
            string url = String.Format(HttpApi.Instance.getLatestProductsUrl, this._previewLatestProductsPage, this._previewLatestProductsPageSize);
            LatestProductsModel.DecodeByUrl(url, this.OnGetLatestProductsSuccess, this.OnGetLatestProductsFail);
        }

        private void OnGetLatestProductsFail(string error)
        {
            Logger.error(TAG, "getLatestProducts failed: {0}", error);
        }

        private void OnGetLatestProductsSuccess(LatestProductsModel data)
        {
            Logger.debug(TAG, "getLatestProducts success.");
            latestProductsModel = data;
            presenter.FillRecommendLatestProducts(data);
        }

        private void OnGetIndexThumbsFail(string error)
        {
            Logger.error(TAG, "getIndexThumbs failed: " + error);
        }

        private void OnGetIndexThumbsSuccess(IndexThumbsModel data)
        {
            Logger.debug(TAG, "getIndexThumbs success.");
            presenter.FillIndexThumbsContent(data);
        }

        private void OnGetSeriesFail(string error)
        {
            Logger.error(TAG, "getSeries failed: " + error);
        }

        private void DuplicateSeriesItems(SeriesModel data, int duplicateCount)
        {
            if (data.allSeries.Count > 0)
            {
                SeriesItem toClone = data.allSeries[0];
                for (int i = 0; i < duplicateCount; i++)
                {
                    data.allSeries.Add(toClone);
                }
            }
        }

        /// <summary>
        /// A null or empty access token opens the login dialog instead of navigating; otherwise url
        /// goes to router.GoTo with no parameters.
        /// </summary>
        public void CheckGoTo(string url)
        {
            if (String.IsNullOrEmpty(accessTokenService.accessToken))
            {
                presenter.ShowNeedLoginDialog(true);
            }
            else
            {
                presenter.router.GoTo(url, null, null, null, true);
            }
        }

        private void OnGetSeriesSuccess(SeriesModel data)
        {
            Logger.debug(TAG, "getSeries success");
            presenter.FillSeriesListView(data);
        }
    }
}
