/*
 * Message types exchanged with a React Native host and identified by cmd. R2U types come into
 * Unity, U2R types go out, and each payload sits in a nested Data class.
 */
namespace CyneLor.ReactNativeInterop
{
    public class MsgBase
    {
        public string cmd;
    }

    #region R2U

    public class R2U_ShowProductDetail : MsgBase
    {
        public Data data;
        public class Data
        {
            public string access_token;
            public string refresh_token;
            public int is_open;
            public int product_id;
        }
    }
    #endregion

    #region U2R

    public class U2R_ProductDetailIsClosed : MsgBase
    {
        public Data data;

        public U2R_ProductDetailIsClosed()
        {
            // The constructor fixes the command name; this message's Data payload has no fields.
            cmd = "ProductDetailIsClosed";
        }
        public class Data
        {
        }
    }



    #endregion
}
