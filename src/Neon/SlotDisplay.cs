/*
 * Shows one reel symbol as a sharp image stacked with a motion-blurred image. BlurAmount
 * cross-fades them: the blur image gets the amount as alpha and the sharp image gets the rest, so
 * 0.25 gives 0.25 and 0.75. Visible shows or hides both images together.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ZenteNix.Neon
{
    public class SlotDisplay : MonoBehaviour
    {
        [SerializeField]
        private Image _image;

        [SerializeField]
        private Image _blurImage;

        public bool Visible
        {
            set
            {
                _image.enabled = value;
                _blurImage.enabled = value;
            }
        }

        public float BlurAmount
        {
            set
            {
                SetImageAlpha(_blurImage, value);
                SetImageAlpha(_image, 1 - value);
            }
        }

        public void Initialize(Symbol symbol)
        {
            _image.sprite = symbol.MainImage;
            _blurImage.sprite = symbol.BlurImage;
        }

        private void SetImageAlpha(Image image, float alpha)
        {
            Color color = image.color;
            color.a = alpha;
            image.color = color;
        }
    }
}
