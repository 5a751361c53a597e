/*
 * Fires a UnityEvent once the attached Button has stayed pressed for a set number of seconds.
 * Pointer down starts a timer coroutine, and pointer up or leaving the button cancels it.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ZenteNix.Neon
{
	[RequireComponent(typeof(Button))]
	public class ButtonHoldListener : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler, IPointerEnterHandler
	{
		[SerializeField]
		private float _seconds;

		[SerializeField]
		private UnityEvent _held;

		public void OnPointerUp(PointerEventData eventData)
		{
			EndHold();
		}

		public void OnPointerDown(PointerEventData eventData)
		{
			StartHold();
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			// Re-entering counts only while this object is still the one being pressed, and the
			// timer restarts from zero rather than resuming.
			if (eventData.pointerPress == gameObject)
			{
				StartHold();
			}
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			EndHold();
		}

		private void StartHold()
		{
			if (GetComponent<Button>().IsInteractable())
			{
				// Started by name so that EndHold can stop it by name without keeping a Coroutine
				// reference.
				StartCoroutine("CheckHeld");
			}
		}

		private void EndHold()
		{
			StopCoroutine("CheckHeld");
		}

		private IEnumerator CheckHeld()
		{
			yield return new WaitForSeconds(_seconds);

			// Checked again after the wait, so a button made non-interactable mid-hold does not
			// fire.
			if (GetComponent<Button>().IsInteractable() && _held != null)
			{
				_held.Invoke();
			}
		}
	}
}
