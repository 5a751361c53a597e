/*
 * Saves and fetches user data through API, authenticated with the current Facebook access token.
 * Each save sends a write token, which is replaced by the server's token after every successful
 * read and after any save that succeeds or reports an invalid token. The token is kept locally so
 * it survives restarts.
 */
namespace ZenteNix.Neon
{
    using System;
    using Facebook.Unity;
    using ZenteNix.CymeLix;

        public class FacebookCloudStorageProvider : ICloudStorageProvider
        {
            private static readonly string LAST_WRITE_TOKEN_STORAGE_KEY = "FacebookCloudStorageProvider.LastWriteToken";

            private string _writeToken;

            public bool WriteAllowed { get; set; }

            /// <summary>
            /// Loaded lazily from local storage on first read, defaulting to an empty string; later
            /// reads use the cached field.
            /// </summary>
            public string WriteToken
            {
                get
                {
                    if (_writeToken == null)
                        _writeToken = GenericDataStore.Instance.GetData(LAST_WRITE_TOKEN_STORAGE_KEY, string.Empty);

                    return _writeToken;
                }

                set
                {
                    _writeToken = value;
                    // Every assignment also persists the token locally under the fixed key.
                    GenericDataStore.Instance.SetData(LAST_WRITE_TOKEN_STORAGE_KEY, _writeToken, SerializationType.Local);
                }
            }

            public void GetData(Action<bool, object> onComplete)
            {
                // Without a Facebook login there are no credentials, so the callback reports
                // failure with no data.
                if (!FB.IsLoggedIn)
                {
                    onComplete(false, null);
                    return;
                }

                FacebookAuthentication authentication = new FacebookAuthentication(AccessToken.CurrentAccessToken.UserId,AccessToken.CurrentAccessToken.TokenString);
                API.GetUserData((result) =>
                    {
                        if (result.Success)
                        {
                            WriteToken = result.WriteToken;                        
                        }

                        onComplete(result.Success, result.Data);
                    }, authentication);
            }

            public void SetData(object data, Action<bool, object> onComplete)
            {
                // Saving also requires WriteAllowed; if either check fails, failure is reported
                // without calling the API.
                if (!WriteAllowed || !FB.IsLoggedIn)
                {
                    onComplete(false, null);
                    return;
                }

                FacebookAuthentication authentication = new FacebookAuthentication(AccessToken.CurrentAccessToken.UserId, AccessToken.CurrentAccessToken.TokenString);
                API.SetUserData((result) =>
                    {
                        // On an invalid write token the server's token is adopted for the next
                        // save, and the caller gets Success false together with the returned data.
                        if (result.Success || result.InvalidWriteToken)
                        {
                            WriteToken = result.WriteToken;
                            onComplete(result.Success, result.Data);
                        }
                        else
                            onComplete(false, null);
                    }, authentication, WriteToken, data);
            }
        }
}
