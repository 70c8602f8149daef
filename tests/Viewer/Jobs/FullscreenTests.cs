/*
 * Drives the desktop viewer's fullscreen controls and floating window, checking UI state after
 * each command. The local Expect helper steps twenty frames so that panel slides can finish. It
 * then checks that, in fullscreen, the left, right and bottom panels sit 400, 400 and 200 units
 * off-screen, and at zero otherwise, that the fullscreen button's sprite has changed, and that no
 * quit was requested. The window half minimizes, maximizes and drags the window, then snaps it to
 * each side edge, which splits the camera viewport and turns fullscreen on without an exit button.
 * Escape with fullscreen off finally requests a quit.
 */
using System.Reflection;
using MireVio.ModelViewer.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace ViewerTests
{
    public class FullscreenTests
    {
        /// <summary>
        /// Reads Application's non-public static quitRequested flag by reflection; GetValue takes
        /// null because the field is static.
        /// </summary>
        static bool QuitRequested => (bool)typeof(Application).GetField("quitRequested", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        [Fact]
        public void KeysAndButtonsSlideThePanelsOutAndEscapeLeavesWithoutQuittingAndTheWindowSnapsToTheEdges()
        {
            using var viewer = new ViewerHost();
            var fullscreen = ViewerHost.In<UIFullscreenController>(viewer.Desktop);
            var image = GameObject.Find("Fullscreen Button").GetComponent<Image>();
            // The starting sprite is kept so that Expect can detect fullscreen by the button image
            // differing from it.
            var icon = image.sprite;
            RectTransform Panel(string name) => (RectTransform)GameObject.Find(name).transform;
            var panels = new[] { Panel("Left Panel"), Panel("Right Panel"), Panel("Bottom Panel") };
            void Expect(bool full, bool exitButton = true)
            {
                ViewerHost.Steps(20);
                Assert.Equal(full, fullscreen.IsFullscreen);
                Assert.Equal(full ? -400 : 0, panels[0].anchoredPosition.x, 3);
                Assert.Equal(full ? 400 : 0, panels[1].anchoredPosition.x, 3);
                Assert.Equal(full ? -200 : 0, panels[2].anchoredPosition.y, 3);
                Assert.Equal(full, image.sprite != icon);
                // Edge-snapped fullscreen passes exitButton false, because no exit button appears
                // in that case.
                Assert.Equal(full && exitButton, GameObject.Find("Exit Fullscreen Button") != null);
                Assert.False(QuitRequested);
            }

            Host.Command("key F1");
            Expect(true);
            Host.Command("key Escape");
            Expect(false);
            Host.Command("click Fullscreen Button");
            Expect(true);
            Host.Command("click Exit Fullscreen Button");
            Expect(false);

            var window = ViewerHost.In<UIWindow>(viewer.Desktop);
            var rect = (RectTransform)window.transform;
            var alpha = GameObject.Find("Canvas/Window/PDF Viewer").GetComponent<CanvasGroup>();
            var camera = GameObject.Find("Camera").GetComponent<Camera>();
            // The window starts minimized with its content group fully transparent.
            Assert.True(window.IsMinimized);
            Assert.Equal(0, alpha.alpha);
            Host.Command("click Maximize Button");
            Assert.True(window.IsMaximized);
            Assert.Equal(new Vector2(1200, 800), rect.sizeDelta);
            // A second click leaves maximized for the 660 by 700 windowed size, and the content
            // becomes opaque.
            Host.Command("click Maximize Button");
            Assert.True(window.IsWindowed);
            Assert.Equal(new Vector2(660, 700), rect.sizeDelta);
            Assert.Equal(1, alpha.alpha);
            Host.Command("mouse 600 400");
            Host.Command("drag Header 100 -50");
            Assert.Equal(new Vector2(100, -50), rect.anchoredPosition);

            Host.Command("mouse 100 400");
            // Dragging from x 100 by -95 reaches the left edge, so the window fills the left half
            // at 600 by 800, and the camera rect starting at 0.5 moves the 3D view to the right
            // half.
            Host.Command("drag Header -95 0");
            Assert.Equal(new Rect(0.5f, 0, 0.5f, 1), camera.rect);
            Assert.Equal(new Vector2(600, 800), rect.sizeDelta);
            Assert.Equal(new Vector2(-300, 0), rect.anchoredPosition);
            Expect(true, false);
            // Dragging 300 right pulls the window off the edge, restoring its windowed size, its
            // centre and the full camera rect.
            Host.Command("drag Header 300 0");
            Assert.Equal(new Rect(0, 0, 1, 1), camera.rect);
            Assert.Equal(new Vector2(660, 700), rect.sizeDelta);
            Assert.Equal(new Vector2(0, 0), rect.anchoredPosition);
            Assert.False(fullscreen.IsFullscreen);

            Host.Command("mouse 1100 400");
            Host.Command("drag Header 95 0");
            Assert.Equal(new Rect(0, 0, 0.5f, 1), camera.rect);
            Assert.Equal(new Vector2(300, 0), rect.anchoredPosition);
            // Minimizing from the right-edge snap parks the window at (630, -820) and ends the
            // split view and fullscreen.
            Host.Command("click Minimize Button");
            Assert.True(window.IsMinimized);
            Assert.Equal(0, alpha.alpha);
            Assert.Equal(new Vector2(630, -820), rect.anchoredPosition);
            Assert.Equal(new Rect(0, 0, 1, 1), camera.rect);
            Expect(false);

            Host.Command("key Escape");
            // The quit flag is only set after a frame has run.
            Host.Step();
            Assert.True(QuitRequested);
        }
    }
}
