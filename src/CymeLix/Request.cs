/*
 * Sends one encrypted API call and delivers a ServerResult to OnResponse. Run draws a fresh
 * 16-byte AES key and encrypts it with the RSA public key from Settings. It then encrypts the JSON
 * body with that key and a new IV, and posts Secret, Iv and Data as form fields. A coroutine polls
 * for the reply and decrypts its Data with the same key and IV. _secret and _iv are written in Run
 * and read in WaitForResponse, so a second Run on the same instance replaces the key its first
 * reply is decrypted with.
 */
namespace ZenteNix.CymeLix
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using MiniJSON;
    using System.Text;
    using UnityEngine.Networking;
    using System.IO;
    using System.Security.Cryptography;
    using UnityEngine;
	using ZenteNix.UnityUtilities;

	public abstract class Request
    {
		private static readonly int ENC_KEY_SIZE_BYTES = 16;

        protected Request(Settings settings)
        {
            this.Settings = settings;
        }
        
        public Settings Settings { get; private set; }
        public abstract string MethodName { get; }
        public virtual string ApiVersion { get { return this.Settings.DefaultApiVersion; } }
        public virtual bool ExpectsData { get { return true; } }
        public virtual float TimeoutSeconds { get { return this.Settings.DefaultTimeoutSeconds; } }
		private byte[] _secret;
		private byte[] _iv;

		public void Run(object json)
        {
			// Only NotReachable short-circuits here, and OnResponse runs synchronously before
			// anything is sent.
			if(Application.internetReachability == NetworkReachability.NotReachable)
			{
				this.OnResponse(new ServerResult("Network unavailable"));
				return;
			}

			this._secret = Request.GenerateSharedSecret(ENC_KEY_SIZE_BYTES);
			System.Security.Cryptography.X509Certificates.X509Certificate2 cert = this.Settings.Certificate;
			if(cert == null)
			{
				this.OnResponse(new ServerResult("Invalid certificate"));
				return;
			}

			System.Security.Cryptography.RSACryptoServiceProvider publicKey = cert.PublicKey.Key as System.Security.Cryptography.RSACryptoServiceProvider;
			if(publicKey == null)
			{
				this.OnResponse(new ServerResult("Invalid public key (must be RSA, not DSA)"));
				return;
			}

			// false selects PKCS#1 v1.5 padding rather than OAEP, so the server must decrypt with
			// the matching private key and padding.
			byte[] encryptedSecret = publicKey.Encrypt(this._secret, false);

			WWWForm postData = new WWWForm();
			postData.AddField("Secret", Convert.ToBase64String(encryptedSecret));
			using(AesManaged aes = new AesManaged())
			{
				aes.Key = this._secret;
				aes.GenerateIV();
				this._iv = aes.IV;

				postData.AddField("Iv", Convert.ToBase64String(this._iv));
				try
				{
					string jsonStr = Json.Serialize(json);
					if(this.Settings.Debug) Debug.Log("[CymeLix] Request: " + jsonStr);
					postData.AddField("Data", this.EncryptData(jsonStr, aes));
				}
				catch(Exception e)
				{
					// Serialization or encryption errors are reported through OnResponse, and no
					// request is sent.
					this.OnResponse(new ServerResult(e.ToString()));
					return;
				}
			}

            var request = new WWW(Request.GetMethodUrl(this.Settings.ApiUrl, this.ApiVersion, this.MethodName), postData);

            TrackedCoroutine.Create(() => this.WaitForResponse(request), "CymeLixRequest").Run();
        }

        protected virtual void OnResponse(ServerResult result)
        {
            if(this.Settings.Debug) Debug.Log("[CymeLix] Response: " + result);
		}

        /// <summary>
        /// For example, a base URL ending in /api/ with version 1.0 and method GetConfig yields
        /// .../api/1.0/?Method=GetConfig; without the trailing slash, Uri resolution replaces the
        /// api segment and gives .../1.0/?Method=GetConfig.
        /// </summary>
        private static string GetMethodUrl(string apiUrl, string version, string method)
        {
            string methodStr = version + "/?Method=" + method;
			
			return new Uri(new Uri(apiUrl), methodStr).AbsoluteUri;
				}

        private static byte[] GenerateSharedSecret(int keySize)
        {
            var rngProvider = new RNGCryptoServiceProvider();
            byte[] secret = new byte[keySize];
            rngProvider.GetBytes(secret);
            return secret;
        }

		private string EncryptData(string data, SymmetricAlgorithm algorithm)
		{
			using(MemoryStream ms = new MemoryStream())
			{
				// The inner usings must close before ToArray: disposing the writer flushes it and
				// closes the CryptoStream, which writes the final padded block into the memory
				// stream.
				using(CryptoStream cs = new CryptoStream(ms, algorithm.CreateEncryptor(), CryptoStreamMode.Write))
				{
					// NOTE: new UTF8Encoding(false) prevents the encoder (default is BOM) from inserting leading non-UTF-8 bytes into data and causing .NET deserialization errors!
					using(StreamWriter sw = new StreamWriter(cs, new UTF8Encoding(false)))
					{
						sw.Write(data);
					}
				}

				return Convert.ToBase64String(ms.ToArray());
			}
		}

		private string DecryptData(string encrypted, SymmetricAlgorithm algorithm)
		{
			using(MemoryStream ms = new MemoryStream(Convert.FromBase64String(encrypted)))
			{
				using(CryptoStream cs = new CryptoStream(ms, algorithm.CreateDecryptor(), CryptoStreamMode.Read))
				{
					// NOTE: new UTF8Encoding(false) prevents the encoder (default is BOM) from inserting leading non-UTF-8 bytes into data and causing .NET deserialization errors!
					using(StreamReader sr = new StreamReader(cs, new UTF8Encoding(false)))
					{
						return sr.ReadToEnd();
					}
				}
			}
		}

        private IEnumerator WaitForResponse(WWW request)
        {
            float startTime = Time.time;
            // Polls once per frame until the download finishes or TimeoutSeconds of Unity's
            // Time.time have passed; Time.time follows the time scale.
            while(!request.isDone && (Time.time < (startTime + this.TimeoutSeconds)))
            {
                yield return 0;
            }

            ServerResult result = new ServerResult();
			if(!request.isDone)
			{
				// A timeout is reported as 408, and the Error text makes Success false.
				result.ResponseCode = 408;
				result.Error = "Timeout";
			}
			else
			{
				try
				{
					result.Error = request.error;

					Dictionary<string, object> resultJson = Json.Deserialize(request.text) as Dictionary<string, object>;
					// Status is always required; Data is required only when ExpectsData is true,
					// so a missing Data counts as malformed for every request that does not
					// override it to false.
					if(resultJson == null || !resultJson.ContainsKey("Status") || resultJson["Status"] == null || (this.ExpectsData && (!resultJson.ContainsKey("Data") || resultJson["Data"] == null)))
					{
						result.Error = "Malformed response";
					}
					else
					{
						if(resultJson != null)
						{
							if(resultJson.ContainsKey("Data") && resultJson["Data"] != null)
							{
								using(AesManaged aes = new AesManaged())
								{
									aes.Key = this._secret;
									aes.IV = this._iv;
									// Decrypts with the key and IV sent in the request, and the
									// plaintext JSON is parsed into Data before the status is
									// examined.
									result.Data = Json.Deserialize(this.DecryptData(resultJson["Data"] as string, aes));
								}
							}

							// Success here reflects only request.error, so the server's Message
							// replaces the error only when the transport already reported one.
							if(!result.Success && resultJson.ContainsKey("Message"))
								result.Error = resultJson["Message"] as string;

							if(resultJson.ContainsKey("Status") && resultJson["Status"] != null)
								result.ResponseCode = (int)(long)resultJson["Status"];
						}
					}
				}
				catch(Exception e)
				{
					result.Error = e.ToString();
				}
			}

            OnResponse(result);            
        }
    }
}
