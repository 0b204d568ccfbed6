/*
 * Handles the login page. On construction it clears the input fields. On login it posts the
 * username and password as a password-grant multipart form to the token endpoint and shows a
 * waiting mask until TokenModel reports back. On success the access token goes to both the HTTP
 * manager's authorization header and AccessTokenService, and the router returns to HomeGround. On
 * failure, known server error codes are mapped to localized messages.
 */
using Karma;
using Karma.Metadata;
using CyneLor.Data;
using CyneLor.Localization;
using CyneLor.Net;
using CyneLor.Presenters;
using CyneLor.Services;
using System.Collections.Generic;
using UnityEngine.Networking;

namespace CyneLor.Controllers
{
    /// <summary>
    /// 登录页面控制器
    /// </summary>
    [Controller]
    public class LoginController : IController
    {
        public const string TAG = "CyneLor.Controllers.LoginController";

        public const string CLIENT_ID = "1";
        public const string CLIENT_SECRET = "YOUR_CLIENT_SECRET";

        /// <summary>
        /// 页面对象
        /// </summary>
        public LoginPresenter presenter { get; private set; }
        /// <summary>
        /// MineController and ProductDetailController resolve this same service type to read or
        /// clear the stored tokens.
        /// </summary>
        public AccessTokenService accessTokenService { get; private set; }

        public void OnDestroy()
        {
        }

        public void PostConstructor(LoginPresenter presenter)
        {
            this.presenter = presenter;

            this.presenter.SetUsername(string.Empty);
            this.presenter.SetPassword(string.Empty);

            // Resolution goes through presenter.container, so it has to come after presenter is
            // assigned.
            accessTokenService = this.presenter.container.Resolve<AccessTokenService>();
        }

        /// <summary>
        /// 开始登录
        /// </summary>
        public void DoLogin(string username, string password)
        {
            Logger.debug(TAG, string.Format("Login({0})", username));

            var url = HttpApi.Instance.flushTokenUrl;
            // The field names follow the OAuth 2.0 resource-owner password grant: grant_type
            // "password", the client credentials, and the user's own name and password.
            var formFlushToken = new List<IMultipartFormSection>();
            formFlushToken.Add(new MultipartFormDataSection("grant_type", "password"));
            formFlushToken.Add(new MultipartFormDataSection("client_id", CLIENT_ID));
            formFlushToken.Add(new MultipartFormDataSection("client_secret", CLIENT_SECRET));
            formFlushToken.Add(new MultipartFormDataSection("username", username));
            formFlushToken.Add(new MultipartFormDataSection("password", password));
            TokenModel.DecodeByUrl(url, formFlushToken, OnLoginSuccess, OnLoginFail);

            // The mask is shown once the request is issued, and both callbacks hide it again.
            presenter.ShowWaitingMask(true);
        }

        /// <summary>
        /// 取消登录
        /// </summary>
        public void DoCancelLogin()
        {
            presenter.router.GoTo("HomeGround");
        }

        private void OnLoginSuccess(TokenModel token)
        {
            presenter.ShowWaitingMask(false);

            Logger.debug(TAG, "登录成功。");

            // The token is stored in both places before the GoTo below, so the page it opens
            // already sees it.
            HttpServerManager.Instance.UpdateAuthorization(token.accessToken);

            accessTokenService.accessToken = token.accessToken;
            accessTokenService.refreshToken = token.refreshToken;

            // 跳转回主页面
            presenter.router.GoTo("HomeGround");
        }

        private void OnLoginFail(string error)
        {
            presenter.ShowWaitingMask(false);

            Logger.debug(TAG, "登录失败。");

            // Each known server error code maps to a "login." text key of the same name. Any other
            // value, including null, shows login.unknow_error.
            if (error == "user_not_find")
            {
                ShowError("login.user_not_find");
            }
            else if (error == "user_disabled")
            {
                ShowError("login.user_disabled");
            }
            else if (error == "invalid_credentials")
            {
                ShowError("login.invalid_credentials");
            }
            else if (error == "do_not_support_supplier")
            {
                ShowError("login.do_not_support_supplier");
            }
            else
            {
                ShowError("login.unknow_error");
            }
        }

        private void ShowError(string key)
        {
            // The key is looked up in the current language's table before the text is handed to
            // the presenter.
            presenter.ShowError(LanguageManager.Instance.FindText(key));
        }
    }
}
