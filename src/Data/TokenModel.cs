/*
 * Posts a multipart form to a URL and turns the token response into a read-only TokenModel. Unlike
 * the GET-based models, the response is gated by CheckError rather than CheckState.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Networking;

namespace CyneLor.Data
{
    public class TokenDTO : BaseDTO
    {
        public Int32 expires_in { get; set; }

        public String token_type { get; set; }

        public String access_token { get; set; }

        public String refresh_token { get; set; }
    }

    public class TokenModel : BaseModel
    {
        private const string TAG = "CyneLor.Data.TokenModel";

        /// <summary>
        /// The constructor replaces these string.Empty initializers with whatever the DTO holds,
        /// null included. All four fields are readonly and cannot change once the model is built.
        /// </summary>
        public readonly String accessToken = string.Empty;
        public readonly Int32 expireTime;
        public readonly String refreshToken = string.Empty;
        public readonly String type = string.Empty;

        public TokenModel(TokenDTO data)
        {
            // expires_in is copied unchanged; no time arithmetic is done here.
            expireTime = data.expires_in;
            type = data.token_type;
            accessToken = data.access_token;
            refreshToken = data.refresh_token;
        }

        public static void DecodeByUrl(String url, List<IMultipartFormSection> form, Action<TokenModel> onSuccess,
            Action<String> onFail)
        {
            Net.HttpServerManager.Instance.Post(url, form, (String json) =>
            {
                var data = Decode<TokenDTO>(TAG, json);

                string errorText;
                if (CheckError(data, out errorText))
                {
                    onFail?.Invoke(errorText);
                    return;
                }

                var model = new TokenModel(data);
                onSuccess?.Invoke(model);
            }, 0);
        }
    }
}
