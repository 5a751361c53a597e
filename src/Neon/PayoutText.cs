/*
 * Fills a set of Text labels once, at Start, with the prize of the machine payout whose
 * FriendlyName matches _payoutName. The default format turns a prize of 50 into "Bet x50". A
 * missing machine or an unmatched name leaves the labels untouched.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace ZenteNix.Neon
{
    public class PayoutText : MonoBehaviour
    {
        [SerializeField]
        private Machine _machine;

        [SerializeField]
        private string _payoutName;

        [SerializeField]
        private Text[] _texts;

        [SerializeField]
        private string _format = "Bet x{0}";

        private void Start()
        {
            if (_machine != null)
            {
                // If several payouts share the name, only the first one is shown.
                Payout mappedPayout = _machine.Payouts.FirstOrDefault(x => x.FriendlyName == _payoutName);
                if (mappedPayout != null)
                {
                    foreach (var textElement in _texts)
                    {
                        textElement.text = string.Format(_format, mappedPayout.Prize);
                    }
                }
            }
        }
    }
}
