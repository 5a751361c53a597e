/*
 * Fetches pending grants from the server behind a loading veil and asks the server to redeem them.
 * Grants are applied locally only when redemption succeeds. Each branch reports success or failure
 * through an analytics event and ends in ShowResult, which swaps the veil for a result dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using ZenteNix.CymeLix;

namespace ZenteNix.Neon
{
	public class GrantChecker : MonoBehaviour
	{
		[SerializeField]
		private GameObject _loadingVeilPrefab;

		[SerializeField]
		private GrantResultDialogController _resultDialogPrefab;

		[SerializeField]
		private SendEvent _eventSender;

		[SerializeField]
		private string _eventSuccessKey;

		public void CheckGrants()
		{
			var loadingVeilInstance = DialogSpawner.Spawn(_loadingVeilPrefab);

			API.GetGrants(result =>
			{
				// A failed lookup and an empty grant list are both handled as failure: a false
				// event and a dialog with no grants.
				if (result.Success && result.Grants.Count > 0)
				{
					try
					{
						// Each grant's id is read from its "GrantId" entry, and a non-string value
						// becomes null.
						API.RedeemGrants(redeemResult =>
						{
							_eventSender.ApplyWithExtraProperties(
								new Dictionary<string, object>
								{
									{_eventSuccessKey, redeemResult.Success}
								}
							);

							// GrantGiver runs only after the server confirms redemption; a failed
							// redeem passes null instead of a list.
							ShowResult(redeemResult.Success
								? GrantGiver.Give(result.Grants)
								: null,
								loadingVeilInstance
							);
						}, result.Grants.Select(x => x["GrantId"] as string));

					}
					catch (Exception e)
					{
						// An exception raised while calling RedeemGrants is reported as a failed
						// redemption and then logged.
						_eventSender.ApplyWithExtraProperties(
							new Dictionary<string, object>
							{
								{_eventSuccessKey, false}
							}
						);

						ShowResult(null, loadingVeilInstance);
						Debug.LogException(e);
					}
				}
				else
				{
					_eventSender.ApplyWithExtraProperties(
						new Dictionary<string, object>
						{
							{_eventSuccessKey, false}
						}
					);

					ShowResult(null, loadingVeilInstance);
				}
			});
		}

		private void ShowResult(IList<IDictionary<string, object>> grants, GameObject loadingVeil)
		{
			var resultDialog = DialogSpawner.Spawn(_resultDialogPrefab);
			// Grants is null whenever nothing was redeemed. The veil is destroyed only after the
			// dialog has been spawned.
			resultDialog.Grants = grants;

			Destroy(loadingVeil);
		}
	}
}
