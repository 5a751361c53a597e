using System;
using UnityEngine;
using UnityEngine.UI;
using ZenteNix.UnityUtilities;

/// <summary>
/// Shows alert dialogs under this object: the positive button runs OnPositiveClick, either button
/// closes the dialog.
/// </summary>
public class AlertDialogs : MonoBehaviour
{
	public class AlertDialogContext
	{
		public string Title { get; set; }
		public string Message { get; set; }
		public string PositiveMessage { get; set; }
		public string NegativeMessage { get; set; }
		public EventHandler OnPositiveClick { get; set; }
	}

	[SerializeField]
	private AlertDialog _dialogPrefab;

	public static AlertDialogs Instance { get; private set; }

	public void ShowAlertDialog(AlertDialogContext context)
	{
		_dialogPrefab.InstantiateChild(gameObject).Show(context);
	}

	private void Awake()
	{
		Instance = this;
	}
}

/// <summary>
/// One alert dialog: fills its texts from the context and wires its two buttons.
/// </summary>
public class AlertDialog : MonoBehaviour
{
	[SerializeField]
	private Text _title;

	[SerializeField]
	private Text _message;

	[SerializeField]
	private Button _positiveButton;

	[SerializeField]
	private Text _positiveText;

	[SerializeField]
	private Button _negativeButton;

	[SerializeField]
	private Text _negativeText;

	public void Show(AlertDialogs.AlertDialogContext context)
	{
		_title.text = context.Title;
		_message.text = context.Message;
		_positiveText.text = context.PositiveMessage;
		_negativeText.text = context.NegativeMessage;
		_positiveButton.onClick.AddListener(() =>
		{
			Destroy(gameObject);
			if (context.OnPositiveClick != null)
			{
				context.OnPositiveClick(this, EventArgs.Empty);
			}
		});
		_negativeButton.onClick.AddListener(() => Destroy(gameObject));
	}
}
