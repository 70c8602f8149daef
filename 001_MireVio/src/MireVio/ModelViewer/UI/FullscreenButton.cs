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
            // The sprite at the first enable is the original; a later enable keeps it and shows
            // the state that the controller has now.
            if (originalSprite == null) originalSprite = image.sprite;
            fullscreenController.onFullscreenChanged += OnFullscreenChanged;
            OnFullscreenChanged(fullscreenController.IsFullscreen);
        }

        void OnDisable()
        {
            fullscreenController.onFullscreenChanged -= OnFullscreenChanged;
        }

        /// <summary>
        /// Swaps only when the shown sprite does not match the flag, so the alternate sprite shows
        /// exactly while fullscreen.
        /// </summary>
        void OnFullscreenChanged(bool isFullscreen)
        {
            if ((image.sprite == alternateSprite) != isFullscreen) SwapSprite();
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
