/*
 * Inspector-wired button that logs the player in or out of Facebook and keeps its label in step
 * with the login state.
 */
namespace ZenteNix.Neon
{
    using Facebook.Unity;
    using UnityEngine;
    using UnityEngine.UI;

    public class FacebookLoginButton : MonoBehaviour
    {
        [SerializeField] private Text _text;
        [SerializeField] private string _eventSource;
        [SerializeField] private string _loggedInText = "LOG OUT";
        [SerializeField] private string _loggedOutText = "LOG IN";

        private void OnEnable()
        {
            // Refreshes the label every time the button is shown, since the login state may have
            // changed while it was hidden.
            _text.text = FB.IsLoggedIn ? _loggedInText : _loggedOutText;
        }

        public void Toggle()
        {
            // Log out?
            if (FB.IsLoggedIn)
            {
                FacebookManager.Instance.LogOut(_eventSource);
                _text.text = _loggedOutText;
            }
            else
            {
                // The label switches to the logged-in text only when the callback reports success;
                // a failed login leaves it unchanged.
                FacebookManager.Instance.LogIn(_eventSource, success =>
                {
                    if (success)
                        _text.text = _loggedInText;
                });
            }
        }
    }
}
