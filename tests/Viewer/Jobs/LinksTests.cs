/*
 * Starts a non-editor viewer with no extra displays. It captures console output while clicking
 * three link buttons and checks that the clicks log one OpenURL line each, in click order. The
 * version label shows "v" plus Application.version and rests half its own height up. It rises by
 * the animation panel's height after the rig loads and drops back after the OBJ loads. The FPS
 * text finally has to parse to a value close to 60.
 */
using System;
using System.IO;
using System.Linq;
using MireVio.ModelViewer;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace ViewerTests
{
    public class LinksTests
    {
        [Fact]
        public void LinksOpenTheirAddressesVersionTextFollowsTheAnimationPanelAndFpsShows()
        {
            using var viewer = new ViewerHost(editor: false, displays: 0);
            // The buttons only exist after startup finishes, so the test waits for them.
            Assert.True(ViewerHost.StepUntil(() => GameObject.Find("Troubleshooting Button") != null));
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                Host.Command("click Troubleshooting Button");
                Host.Command("click Privacy Policy Button");
                Host.Command("click Terms Button");
            }
            finally
            {
                // The console is restored in finally so that a failing click cannot leave output
                // captured for later tests.
                Console.SetOut(console);
            }
            // Splitting on '\n' with TrimEntries also strips '\r', and filtering to OpenURL lines
            // ignores any other logging.
            Assert.Equal(new[] { "http://www.display-vendor.example/mv-no-welronor", "https://display-vendor.example/privacy-policy", "https://display-vendor.example/terms-and-conditions" }.Select(url => "OpenURL: " + url),
                output.ToString().Split('\n', StringSplitOptions.TrimEntries).Where(line => line.StartsWith("OpenURL")));

            var version = GameObject.Find("Version Text").GetComponent<TMP_Text>();
            var rect = (RectTransform)version.transform;
            Assert.Equal("v" + Application.version, version.text);
            Assert.Equal(rect.rect.height / 2, rect.anchoredPosition.y);
            var desktop = ViewerHost.In<MV_LoadModel>(viewer.Desktop);
            desktop.LoadModel(Path.Combine(AppContext.BaseDirectory, "Data", "rig.dae"));
            Assert.True(ViewerHost.StepUntil(() => desktop.ImportedModelCount == 1));
            var panel = (RectTransform)GameObject.Find("Animation Panel").transform;
            Assert.Equal(panel.rect.height + rect.rect.height / 2, rect.anchoredPosition.y);
            desktop.LoadModel(viewer.Write("two.obj", ViewerHost.TwoGroupObj));
            Assert.True(ViewerHost.StepUntil(() => desktop.ImportedModelCount == 2));
            Assert.Equal(rect.rect.height / 2, rect.anchoredPosition.y);

            var fps = GameObject.Find("FPS Text").GetComponent<Text>();
            // TryParse guards against frames where the text is not yet a number; the value must be
            // within 0.5 of 60.
            Assert.True(ViewerHost.StepUntil(() => float.TryParse(fps.text, out float value) && Math.Abs(value - 60) < 0.5f));
        }
    }
}
