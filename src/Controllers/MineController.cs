/*
 * Backs the profile page. On construction it requests the user info and copies its text fields
 * into the presenter's labels. If an avatar path is present, it downloads that image and shows it
 * as the head icon. DoLogout clears both stored tokens and the HTTP authorization, wipes the
 * router history and opens the login page.
 */
using Karma;
using Karma.Metadata;
using CyneLor.Data;
using CyneLor.Net;
using CyneLor.Presenters;
using CyneLor.Services;
using UnityEngine;

namespace CyneLor.Controllers
{
    [Controller]
    public class MineController : IController
    {
        public const string TAG = "CyneLor.Controllers.MineController";

        public MinePresenter presenter { get; private set; }
        public AccessTokenService accessTokenService { get; private set; }
        public UserInfoModel userInfoModel { get; private set; }

        // 析构
        public void OnDestroy()
        {
        }

        public void PostConstructor(MinePresenter presenter)
        {
            this.presenter = presenter;
            // This resolves the same token service that LoginController fills, so DoLogout clears
            // the values stored at login.
            this.accessTokenService = presenter.container.Resolve<AccessTokenService>();

            var url = HttpApi.Instance.getUserInfo;
            UserInfoModel.DecodeByUrl(url, OnGetUserInfoSuccess, OnGetUserInfoFail);
        }

        private void OnGetUserInfoFail(string error)
        {
            Logger.error(TAG, "get UserInfo failed: " + error);
        }

        private void OnGetUserInfoSuccess(UserInfoModel data)
        {
            Logger.debug(TAG, "get UserInfo success.");
            userInfoModel = data;

            this.presenter.name.text = data.name;
            this.presenter.telephone.text = data.telephone;
            this.presenter.email.text = data.email;
            this.presenter.category.text = data.category;

            // With no avatar path the head icon keeps whatever sprite it already has.
            if (!string.IsNullOrEmpty(data.avatarPath))
            {
                HttpServerManager.Instance.GetTexture(data.avatarPath, delegate(Texture2D tex) 
                {
                    // The download can finish after the page is gone or without a texture, so each
                    // reference is checked before use.
                    if (tex == null || this.presenter == null || this.presenter.headIcon == null)
                    {
                        return;
                    }
                    // The sprite covers the whole texture, with its pivot at the centre (0.5,
                    // 0.5).
                    this.presenter.headIcon.sprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                }
                , 3);
            }
        }

        public void DoLogout()
        {
            accessTokenService.accessToken = string.Empty;
            accessTokenService.refreshToken = string.Empty;

            HttpServerManager.Instance.UpdateAuthorization(string.Empty);

            // History is cleared before navigating, so the pages visited while logged in are
            // dropped from the back stack.
            presenter.router.ClearHistory();

            // 跳转回登录界面
            presenter.router.GoTo("Login", null, null, null, false);
        }
    }
}
