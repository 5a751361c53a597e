namespace ZenteNix.CymeLix
{
    using System.Collections.Generic;

    /// <summary>
    /// Represents an authentication method and a configuration of the fields to be sent with server requests
    /// </summary>
    public abstract class Authentication
    {
        protected Authentication()
        {
        }

        /// <summary>
        /// Required by CymeLix.
        /// Identifies the authentication provider in cases where a user may encounter multiple providers - such as data cache lookups.
        /// </summary>
        public abstract string Provider { get; }
        
        /// <summary>
        /// Enumerates the fields that will be sent in requests.
        /// </summary>
        public virtual IEnumerable<KeyValuePair<string, object>> Fields
        {
            get
            {
                // Every provider sends AuthProvider first, so subclasses should yield the base
                // fields before their own.
                yield return new KeyValuePair<string, object>("AuthProvider", this.Provider);
            }
        }
    }
    
    /// <summary>
    /// Sends the Facebook id and access token with each user data request.
    /// </summary>
    public class FacebookAuthentication : Authentication
    {
        public FacebookAuthentication(string fbId, string accessToken)
        {
            this.FbId = fbId;
            this.AccessToken = accessToken;
        }
        
        public override string Provider { get { return "Facebook"; } }
        public string FbId { get; private set; }
        public string AccessToken { get; private set; }
        
        public override IEnumerable<KeyValuePair<string, object>> Fields
        {
            get
            {
                // Keeps AuthProvider in the body; dropping this loop would send only the Facebook
                // fields.
                foreach(KeyValuePair<string, object> field in base.Fields)
                    yield return field;

                yield return new KeyValuePair<string, object>("FBID", this.FbId);
                yield return new KeyValuePair<string, object>("AccessToken", this.AccessToken);
            }
        }
    }
}
