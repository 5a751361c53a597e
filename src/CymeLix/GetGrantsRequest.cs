/*
 * Sends the install id as a GetGrants request and turns the decrypted reply into a list of grant
 * dictionaries for the completion callback.
 */
namespace ZenteNix.CymeLix
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// Requests pending grants.
	/// </summary>
	public class GetGrantsRequest : Request
	{
		private readonly Action<GetGrantsRequest.Result> _onComplete;
		private readonly string _installId;

		public GetGrantsRequest(Settings settings, Action<GetGrantsRequest.Result> onComplete, string installId)
			: base(settings)
		{
			this._onComplete = onComplete;
			this._installId = installId;
		}

		public override string MethodName { get { return "GetGrants"; } }

		public void Run()
		{
			Dictionary<string, object> json = new Dictionary<string, object>();
			json["InstallId"] = this._installId;

			this.Run(json);
		}

		protected override void OnResponse(ServerResult result)
		{
			Result response = new Result();

			if(result.Success)
			{
				try
				{
					// If Data is not a list, the as cast yields null and Cast throws; if any
					// element is not a string-keyed dictionary, ToList throws. Either way the
					// exception text becomes Error and Grants stays null.
					response.Grants = (result.Data as IList).Cast<IDictionary<string, object>>().ToList();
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

			public IList<IDictionary<string, object>> Grants { get; set; }
		}
	}
}
