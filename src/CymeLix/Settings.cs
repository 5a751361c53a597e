/*
 * A Unity ScriptableObject asset, created from the Config/CymeLix Settings menu, holds the API
 * endpoint, the default version and timeout, the debug logging flag and a base64 server
 * certificate read by Request. Each property reads or writes its serialized field directly.
 */
namespace ZenteNix.CymeLix
{
    using System;
    using UnityEngine;

    [CreateAssetMenu(menuName = "Config/CymeLix Settings")]
    public class Settings : ScriptableObject
    {
        [SerializeField] private bool _debug = false;
        [SerializeField] private string _apiUrl = string.Empty;
        /// <summary>
        /// Used as the URL segment after ApiUrl unless a request overrides ApiVersion.
        /// </summary>
        [SerializeField] private string _defaultApiVersion = "1.0";
        [SerializeField] private string _certificate = string.Empty;
        /// <summary>
        /// Seconds of Unity game time a request waits before it reports a 408 timeout.
        /// </summary>
        [SerializeField] private float _defaultTimeoutSeconds = 10.0f;
        
        public bool Debug
        {
            get
            {
                return this._debug;
            }
            set
            {
                this._debug = value;
            }
        }
        
        public string DefaultApiVersion
        {
            get
            {
                return this._defaultApiVersion;
            }
            set
            {
                this._defaultApiVersion = value;
            }
        }
        
        public string ApiUrl
        {
            get
            {
                return this._apiUrl;
            }
            set
            {
                this._apiUrl = value;
            }
        }
        
        public float DefaultTimeoutSeconds
        {
            get
            {
                return this._defaultTimeoutSeconds;
            }
            set
            {
                this._defaultTimeoutSeconds = value;
            }
        }
        
        public string Base64Certificate
        {
            get
            {
                return this._certificate;
            }
            set
            {
                this._certificate = value;
            }
        }
        
        public System.Security.Cryptography.X509Certificates.X509Certificate2 Certificate
        {
            get
            {
                // Decoded on every access, returning a new certificate object each time; an empty
                // or non-base64 string returns null, which Request reports as "Invalid
                // certificate".
                if(string.IsNullOrEmpty(this._certificate))
                    return null;

                byte[] data;
                try
                {
                    data = Convert.FromBase64String(this._certificate);
                }
                catch(FormatException)
                {
                    return null;
                }
                
                return new System.Security.Cryptography.X509Certificates.X509Certificate2(data);
            }
        }
    }
}
