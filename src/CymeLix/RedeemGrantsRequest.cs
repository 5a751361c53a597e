/*
 * Sends the install id and a list of grant ids to redeem. The reply carries no data, so the
 * callback only receives the error, if there is one.
 */
namespace ZenteNix.CymeLix
{
	using System;
	using System.Collections;
	using System.Collections.Generic;

	/// <summary>
	/// Redeems grants.
	/// </summary>
	public class RedeemGrantsRequest : Request
	{
		private readonly Action<RedeemGrantsRequest.Result> _onComplete;
		private readonly string _installId;
		private readonly IEnumerable<string> _grantIds;

		public RedeemGrantsRequest(Settings settings, Action<RedeemGrantsRequest.Result> onComplete, string installId, IEnumerable<string> grantIds)
			: base(settings)
		{
			this._onComplete = onComplete;
			this._installId = installId;
			this._grantIds = grantIds;
		}

		public override string MethodName { get { return "RedeemGrants"; } }
		/// <summary>
		/// Lets the base class accept a response with no Data field, which it would otherwise treat
		/// as malformed.
		/// </summary>
		public override bool ExpectsData { get { return false; } }

		public void Run()
		{
			Dictionary<string, object> json = new Dictionary<string, object>();
			json["InstallId"] = this._installId;
			// Copying into a List enumerates grantIds now, so the serialized array reflects the
			// sequence as it is when Run is called.
			json["GrantIds"] = new List<string>(this._grantIds);

			this.Run(json);
		}

		protected override void OnResponse(ServerResult result)
		{
			Result response = new Result();
			response.Error = result.Error;

			base.OnResponse(result);
			if(this._onComplete != null)
				this._onComplete(response);
		}

		public class Result : BaseResult
		{
			public Result() : base()
			{
			}
		}
	}
}
