namespace CyneLor.Services
{
    /// <summary>
    /// The tokens of the logged-in user, one instance shared by every page through the root
    /// container. Both are empty while nobody is logged in.
    /// </summary>
    public class AccessTokenService
    {
        public string accessToken = string.Empty;
        public string refreshToken = string.Empty;
    }
}
