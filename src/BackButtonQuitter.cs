/*
 * Shows a confirmation alert when the Escape key is released, which Unity also raises for the
 * Android back button; only the positive option is wired up, and it quits the app.
 */
using System;

using UnityEngine;

public class BackButtonQuitter : MonoBehaviour
{
	[SerializeField]
	private string _title;

	[SerializeField]
	private string _message;

	[SerializeField]
	private string _positiveOption;

	[SerializeField]
	private string _negativeOption;

	private void Update()
	{
		if (Input.GetKeyUp(KeyCode.Escape))
		{
			// Each serialized text is a format template where {0} becomes the product name, so
			// "Quit {0}?" turns into "Quit MyGame?".
			var productName = Application.productName;
			var context = new AlertDialogs.AlertDialogContext
			{
				Title = string.Format(_title, productName),
				Message = string.Format(_message, productName),
				PositiveMessage = string.Format(_positiveOption, productName),
				NegativeMessage = string.Format(_negativeOption, productName),
				OnPositiveClick = OnConfirmed
			};

			AlertDialogs.Instance.ShowAlertDialog(context);
		}
	}

	private void OnConfirmed(object sender, EventArgs e)
	{
		Application.Quit();
	}
}
