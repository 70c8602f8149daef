using UnityEngine;
using UnityEngine.UI;

namespace MireVio.ModelViewer.UI
{
    public class FullscreenButton : MonoBehaviour
    {
        [SerializeField] private Image image;

        [SerializeField] private Sprite alternateSprite;

        [SerializeField] private UIFullscreenController fullscreenController;
        
        Sprite originalSprite;
        
        private void Reset()
        {
            image = GetComponent<Image>();
        }

        void OnEnable()
        {
            // The sprite at enable time is taken as the original; re-enabling while swapped makes
            // the alternate sprite the new original.
            originalSprite = image.sprite;
            fullscreenController.onFullscreenChanged += OnFullscreenChanged;
        }

        void OnDisable()
        {
            fullscreenController.onFullscreenChanged -= OnFullscreenChanged;
        }

        /// <summary>
        /// Toggles rather than reading the flag, so it stays correct only if every change event is
        /// received.
        /// </summary>
        void OnFullscreenChanged(bool isFullscreen)
        {
            SwapSprite();
        }
         
        void SwapSprite()
        {
            if (image.sprite == originalSprite)
            {
                image.sprite = alternateSprite;
            }
            else
            {
                image.sprite = originalSprite;
            }
        }
    }
}
