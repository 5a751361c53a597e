/*
 * Builds a GetConfig request from the install id, a debug flag and the caller's session
 * parameters, and sends it through the base Request pipeline. The decrypted reply becomes a
 * string-valued map that is handed to the completion callback. Run starts the call. OnResponse
 * arrives later from the base class, or at once if sending fails before the network call.
 */
namespace ZenteNix.CymeLix
{
	using System;
	using MiniJSON;
	using System.Collections.Generic;
	using UnityEngine;

	/// <summary>
	/// Requests experiment configuration.
	/// </summary>
	public class GetConfigRequest : Request
	{
		private readonly Action<GetConfigRequest.Result> _onComplete;
		private readonly IEnumerable<KeyValuePair<string, object>> _sessionParams;
		private readonly string _installId;

		public GetConfigRequest(Settings settings, Action<GetConfigRequest.Result> onComplete, string installId, IEnumerable<KeyValuePair<string, object>> sessionParams)
			: base(settings)
		{
			this._onComplete = onComplete;
			this._installId = installId;
			this._sessionParams = sessionParams;
		}

		public override string MethodName { get { return "GetConfig"; } }

		public void Run()
		{
			Dictionary<string, object> json = new Dictionary<string, object>();
			json["InstallId"] = this._installId;
			// True when running in the Unity editor or in a development build.
			json["Debug"] = Application.isEditor || Debug.isDebugBuild;
			// Session parameters are copied after the fixed keys, so a parameter named InstallId
			// or Debug overwrites them; a null sequence throws here, outside any catch.
			foreach(KeyValuePair<string, object> param in this._sessionParams)
				json[param.Key] = param.Value;

			this.Run(json);
		}

		protected override void OnResponse(ServerResult result)
		{
			Result response = new Result();

			if(result.Success)
			{
				try
				{
					Dictionary<string, object> data = result.Data as Dictionary<string, object>;
					// If Data is not a dictionary, Values stays null and no Error is set, so the
					// caller sees Success with null Values.
					if(data != null)
					{
						response.Values = new Dictionary<string, string>();
						// Any entry whose value is not a string is stored as null rather than
						// rejected.
						foreach(KeyValuePair<string, object> entry in data)
							response.Values[entry.Key] = entry.Value as string;
					}
				}
				catch(Exception e)
				{
					response.Error = e.ToString();
				}
			}
			else
			{
				response.Error = result.Error;
			}

			base.OnResponse(result);
			if(this._onComplete != null)
				this._onComplete(response);
		}

		public class Result : BaseResult
		{
			public Result() : base()
			{
			}

			/// <summary>
			/// Value-name keyed dictionary.
			/// Each value is either an experiment name (if the experimented values used for the result) or a resulting variable name (if resulted from a set)
			/// </summary>
			public IDictionary<string, string> Values { get; set; }

			public override string ToString()
			{
				return base.ToString() + "\nValues: " + Json.Serialize(Values);
			}
		}
	}
}
