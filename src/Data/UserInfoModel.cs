/*
 * Fetches the user profile by URL and keeps a handful of its fields in UserInfoModel after the
 * CheckState gate. The profile sits under the payload's data member, so every field is read
 * through data.data.
 */
using System;

namespace CyneLor.Data
{
    public class UserInfoDTO : BaseDTO
    {
        public UserInfo data { get; set; }

        public class UserInfo
        {
            public String about_us { get; set; }

            public String avatarPath { get; set; }

            public Int32 bind_wx { get; set; }

            public Int32 category { get; set; }

            public String email { get; set; }

            public Int32 id { get; set; }

            public String introduction { get; set; }

            public String logo { get; set; }

            public String name { get; set; }

            public String reCategory { get; set; }

            public String supplier_area { get; set; }

            public String supplier_email { get; set; }

            public String supplier_name { get; set; }

            public String supplier_tel { get; set; }

            public String tel { get; set; }

            public String wx_nickname { get; set; }
        }
    }

    public class UserInfoModel : BaseModel
    {
        private const string TAG = "CyneLor.Data.UserInfoModel";

        public string avatarPath;
        public string name;
        public string introduction;
        public string email;
        public string telephone;
        public string category;

        /// <summary>
        /// data.data must be non-null. Only six fields are copied: telephone comes from tel, not
        /// supplier_tel, and category comes from the reCategory text rather than the integer
        /// category. The supplier, wx and about_us fields are dropped.
        /// </summary>
        public UserInfoModel(UserInfoDTO data)
        {
            avatarPath = data.data.avatarPath;
            name = data.data.name;
            introduction = data.data.introduction;
            email = data.data.email;
            telephone = data.data.tel;
            category = data.data.reCategory;
        }

        public static void DecodeByUrl(String url, Action<UserInfoModel> onSuccess, Action<String> onFail)
        {
            Net.HttpServerManager.Instance.GetText(url, (String json) =>
            {
                var data = Decode<UserInfoDTO>(TAG, json);

                string errorText;
                if (CheckState(data, out errorText))
                {
                    onFail?.Invoke(errorText);
                    return;
                }

                var model = new UserInfoModel(data);
                onSuccess?.Invoke(model);
            }, 0);
        }
    }
}
