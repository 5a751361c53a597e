// Stand-in for the game's backend server, as the client in src/CymeLix calls it: GetConfig,
// GetGrants, RedeemGrants, GetUserData, SetUserData. The user data is kept in <certdir>/users.json
// and the redeemed grant ids per InstallId in <certdir>/redeemed.json across runs (as a backend
// keeps them).
//
// Usage: mono Server.exe <port> <config.json> <grants.json> <certdir>
//   config.json: {"name": "string value", ...}, re-read on each GetConfig.
//   grants.json: [{"GrantId": "g1", "Type": "coins", "SubType": "relative", "Quantity": 100}, ...],
//                re-read on each GetGrants; redeemed ids are remembered per InstallId.
//   certdir:     gets a new RSA key and self-signed certificate (made with openssl) on each start;
//                <certdir>/cert.b64 holds the certificate's DER as one base64 line, for
//                Settings.Base64Certificate.
// Listens on http://127.0.0.1:<port>/ and prints "listening on <url>" once ready, then one line per
// request. A request is a form POST to <version>/?Method=<name> with Secret (the AES key, RSA
// PKCS#1 v1.5 encrypted), Iv and Data (AES-CBC of the JSON body). The answer is
// {"Status", "Data" (AES-CBC of the answer's JSON with the same key and IV), "Message" (failures)},
// sent with Status as the HTTP code. Failures carry Data = encrypted null when the key was read,
// so the client takes their Message.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web.Script.Serialization;

static class Server
{
	static readonly JavaScriptSerializer Json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
	static readonly Dictionary<string, HashSet<string>> Redeemed = new Dictionary<string, HashSet<string>>();
	// AuthProvider/FBID -> {write token, user data JSON string}
	static readonly Dictionary<string, string[]> Users = new Dictionary<string, string[]>();
	static string _configPath, _grantsPath, _usersPath, _redeemedPath;
	static RSACryptoServiceProvider _rsa;

	static int Main(string[] args)
	{
		if (args.Length != 4)
		{
			Console.Error.WriteLine("usage: mono Server.exe <port> <config.json> <grants.json> <certdir>");
			return 2;
		}
		_configPath = args[1];
		_grantsPath = args[2];
		_rsa = MakeCertificate(args[3]);
		_usersPath = Path.Combine(args[3], "users.json");
		if (File.Exists(_usersPath))
			foreach (var u in (Dictionary<string, object>)Json.DeserializeObject(File.ReadAllText(_usersPath)))
				Users[u.Key] = ((object[])u.Value).Cast<string>().ToArray();
		_redeemedPath = Path.Combine(args[3], "redeemed.json");
		if (File.Exists(_redeemedPath))
			foreach (var r in (Dictionary<string, object>)Json.DeserializeObject(File.ReadAllText(_redeemedPath)))
				Redeemed[r.Key] = new HashSet<string>(((object[])r.Value).Cast<string>());
		string url = "http://127.0.0.1:" + int.Parse(args[0]) + "/";
		var listener = new HttpListener();
		listener.Prefixes.Add(url);
		listener.Start();
		Console.WriteLine("listening on " + url);
		while (true)
			Handle(listener.GetContext());
	}

	static RSACryptoServiceProvider MakeCertificate(string dir)
	{
		Directory.CreateDirectory(dir);
		string key = Path.Combine(dir, "key.pem"), pem = Path.Combine(dir, "cert.pem"), p12 = Path.Combine(dir, "cert.p12");
		string pw = Guid.NewGuid().ToString("N");
		OpenSsl("req -x509 -newkey rsa:2048 -nodes -keyout " + Q(key) + " -out " + Q(pem) + " -days 365 -subj /CN=localhost");
		// Mono reads a PKCS#12 file only with these (older) algorithms.
		OpenSsl("pkcs12 -export -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1 -passout pass:" + pw
			+ " -inkey " + Q(key) + " -in " + Q(pem) + " -out " + Q(p12));
		var cert = new X509Certificate2(p12, pw, X509KeyStorageFlags.Exportable);
		File.WriteAllText(Path.Combine(dir, "cert.b64"), Convert.ToBase64String(cert.RawData) + "\n");
		return (RSACryptoServiceProvider)cert.PrivateKey;
	}

	static string Q(string path) { return "\"" + path + "\""; }

	static void OpenSsl(string arguments)
	{
		var info = new ProcessStartInfo("openssl", arguments) { UseShellExecute = false, RedirectStandardError = true };
		using (var p = Process.Start(info))
		{
			string err = p.StandardError.ReadToEnd();
			p.WaitForExit();
			if (p.ExitCode != 0)
				throw new Exception("openssl " + arguments + " failed: " + err);
		}
	}

	static void Handle(HttpListenerContext ctx)
	{
		string method = ctx.Request.QueryString["Method"], who = "", message = null;
		byte[] key = null, iv = null;
		int status = 200;
		object data = null;
		try
		{
			var form = new Dictionary<string, string>();
			using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
				foreach (string pair in reader.ReadToEnd().Split('&'))
				{
					int eq = pair.IndexOf('=');
					if (eq > 0)
						form[WebUtility.UrlDecode(pair.Substring(0, eq))] = WebUtility.UrlDecode(pair.Substring(eq + 1));
				}
			key = _rsa.Decrypt(Convert.FromBase64String(form["Secret"]), false);
			iv = Convert.FromBase64String(form["Iv"]);
			var req = (Dictionary<string, object>)Json.DeserializeObject(Aes(key, iv, form["Data"], false));
			string installId = Str(req, "InstallId");
			who = req.ContainsKey("FBID") ? Str(req, "AuthProvider") + "/" + Str(req, "FBID") : installId;
			switch (method)
			{
				case "GetConfig":
					data = Json.DeserializeObject(File.ReadAllText(_configPath));
					break;
				case "GetGrants":
					data = Grants().Where(g => !RedeemedBy(installId).Contains(Str(g, "GrantId"))).ToList();
					break;
				case "RedeemGrants":
					// Answers with Status only: the request expects no Data.
					foreach (object id in (IEnumerable<object>)req["GrantIds"])
						RedeemedBy(installId).Add(Convert.ToString(id));
					File.WriteAllText(_redeemedPath, Json.Serialize(Redeemed));
					break;
				case "GetUserData":
					data = UserAnswer(User(who));
					break;
				case "SetUserData":
					string[] user = User(who);
					if (Str(req, "WriteToken") != user[0])
					{
						status = 409;
						message = "Invalid write token";
					}
					else
					{
						user[0] = Guid.NewGuid().ToString();
						user[1] = Str(req, "UserData");
						Users[who] = user;
						File.WriteAllText(_usersPath, Json.Serialize(Users));
					}
					data = UserAnswer(user);
					break;
				default:
					status = 400;
					message = "Unknown method: " + method;
					break;
			}
		}
		catch (Exception e)
		{
			status = 400;
			message = "Bad request: " + e.Message;
			data = null;
		}

		try
		{
			var answer = new Dictionary<string, object> { { "Status", status } };
			if (key != null && (data != null || status != 200))
				answer["Data"] = Aes(key, iv, Json.Serialize(data), true);
			if (status != 200)
				answer["Message"] = message;
			byte[] body = Encoding.UTF8.GetBytes(Json.Serialize(answer));
			ctx.Response.StatusCode = status;
			ctx.Response.ContentType = "application/json";
			ctx.Response.ContentLength64 = body.Length;
			ctx.Response.OutputStream.Write(body, 0, body.Length);
			ctx.Response.Close();
		}
		catch (Exception e)
		{
			message += " (answer not sent: " + e.Message + ")";
		}
		Console.WriteLine(ctx.Request.Url.AbsolutePath + " " + method + " " + who + " -> " + status + (message == null ? "" : " " + message));
	}

	static string Str(IDictionary<string, object> d, string key)
	{
		object v;
		return d.TryGetValue(key, out v) && v != null ? Convert.ToString(v) : "";
	}

	static IEnumerable<Dictionary<string, object>> Grants()
	{
		return ((object[])Json.DeserializeObject(File.ReadAllText(_grantsPath))).Cast<Dictionary<string, object>>();
	}

	static HashSet<string> RedeemedBy(string installId)
	{
		HashSet<string> set;
		if (!Redeemed.TryGetValue(installId, out set))
			Redeemed[installId] = set = new HashSet<string>();
		return set;
	}

	// A user never written has an empty token and empty data; it is stored on its first write.
	static string[] User(string who)
	{
		string[] user;
		return Users.TryGetValue(who, out user) ? user : new[] { "", "" };
	}

	static Dictionary<string, object> UserAnswer(string[] user)
	{
		return new Dictionary<string, object> { { "WriteToken", user[0] }, { "Data", user[1] } };
	}

	// AES-CBC with PKCS7 padding over UTF-8 text; the ciphertext is base64.
	static string Aes(byte[] key, byte[] iv, string text, bool encrypt)
	{
		using (var aes = new AesManaged { Key = key, IV = iv })
		using (var t = encrypt ? aes.CreateEncryptor() : aes.CreateDecryptor())
		{
			byte[] input = encrypt ? new UTF8Encoding(false).GetBytes(text) : Convert.FromBase64String(text);
			byte[] output = t.TransformFinalBlock(input, 0, input.Length);
			return encrypt ? Convert.ToBase64String(output) : new UTF8Encoding(false).GetString(output);
		}
	}
}
