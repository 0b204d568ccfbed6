/*
 * Receives JSON messages from the React Native side through UnityMessageManager, reads the cmd
 * field from a first generic parse, and routes by it to a typed handler. The only handled command
 * stores the access and refresh tokens in AccessTokenService, pushes a non-empty access token to
 * the HTTP layer, and navigates to the ProductDetail page with the product id and open flag. The
 * subscription is added in PostConstructor after the presenter is stored and removed in OnDestroy,
 * so handlers run with the presenter already set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Karma;
using Karma.Metadata;
using CyneLor.Presenters;
using CyneLor.Net;
using CyneLor.Services;
using JsonFx.Json;

namespace CyneLor.Controllers
{
    [Controller]
    public class BlankPageController : IController
    {
        public const string TAG = "CyneLor.Controllers.BlankPageController";

        public BlankPagePresenter presenter { get; private set; }

        public void OnDestroy()
        {
            UnityMessageManager.Instance.OnMessage -= this.OnMessageFromRN;
        }

        #region React Native接口处理

        /// <summary>
        /// Any exception from parsing or handling is caught and logged here, so a malformed or
        /// unknown message does not propagate back into the event raise.
        /// </summary>
        private void OnMessageFromRN(string message)
        {
            try
            {
                // The text is parsed once as MsgBase only to read cmd; the chosen handler parses
                // the same raw text again into its own specific type.
                ReactNativeInterop.MsgBase msg = JsonReader.Deserialize<ReactNativeInterop.MsgBase>(message);
                DispatchMessages(msg.cmd, message);
            }
            catch (Exception e)
            {
                Logger.exception(TAG, "处理ReactNative发送过来的消息时发生了异常。", e);
            }
        }

        private void DispatchMessages(string cmd, string message)
        {
            switch (cmd)
            {
                case "ShowProductDetail":
                    OnMessage_ShowProductDetail(JsonReader.Deserialize<ReactNativeInterop.R2U_ShowProductDetail>(message));
                    break;
                default:
                    Logger.error(TAG, "收到无法识别的消息：{0}", message);
                    break;
            }
        }

        private void OnMessage_ShowProductDetail(ReactNativeInterop.R2U_ShowProductDetail cmd)
        {
            // Both tokens are overwritten even when empty, but the HTTP authorization is only
            // updated when the new access token is non-empty.
            AccessTokenService accessTokenService = presenter.container.Resolve<AccessTokenService>();
            accessTokenService.accessToken = cmd.data.access_token;
            accessTokenService.refreshToken = cmd.data.refresh_token;

            if (!String.IsNullOrEmpty(cmd.data.access_token))
            {
                HttpServerManager.Instance.UpdateAuthorization(cmd.data.access_token);
            }

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("product_id", cmd.data.product_id);
            parameters.Add("is_open", cmd.data.is_open);
            presenter.router.GoTo("ProductDetail", parameters, null, null, true);
        }

        #endregion

        public void PostConstructor(BlankPagePresenter presenter)
        {
            this.presenter = presenter;
            UnityMessageManager.Instance.OnMessage += this.OnMessageFromRN;
        }
    }
}
