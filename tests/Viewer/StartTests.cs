using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using MireVioExample;
using TMPro;
using UnityEngine;
using Xunit;

namespace ViewerTests
{
    public class StartTests
    {
        [Fact]
        public void DesktopWindowStartsTheHologramWindowAndBothLoadTheImportedModelThenQuit()
        {
            string folder = Path.Combine(Path.GetTempPath(), "viewer-start-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string model = Path.Combine(folder, "two.obj");
            File.WriteAllText(model, ViewerHost.TwoGroupObj);
            var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "MireVioExample.dll"));
            start.Environment["WELRONOR_DISPLAYS"] = "1";
            using var process = Process.Start(start);
            // A left drag typed one mouse line a frame, as a user types it.
            process.StandardInput.Write("wait 4\nclick Import Button\n" + model + "\nwait 3\nmouse 900 500 0\nwait 0.2\nmouse 950 500 0\nwait 0.2\nmouse 1000 520 0\nwait 0.2\nmouse 1000 520\nwait 1\nquit\n");
            process.StandardInput.Flush();
            string output = process.StandardOutput.ReadToEnd();
            Assert.True(process.WaitForExit(60000));

            Assert.Contains("relaunch new process", output);
            Assert.Contains("Received IPC message: WELRONORWindowLoaded", output);
            Assert.Contains("Model fully loaded on Monitor2D.", output);
            Assert.Contains("Model fully loaded on WELRONOR.", output);
            // The hologram camera turned by the drag, as the desktop window hears it through orbit sync.
            string sync = output.Split('\n').Last(line => line.Contains("Received IPC message: {\"type\":\"MessageOrbitSync\""));
            var message = JsonUtility.FromJson<MV_LoadModel.MessageObject>(sync.Substring(sync.IndexOf('{')));
            Assert.InRange(JsonUtility.FromJson<MV_OrbitSync.MessageOrbitSync>(message.data).rotation.eulerAngles.y, 1f, 90f);
            using var hologramReceiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, ViewerScene.DesktopToHologramPort));
        }

        [Fact]
        public void ModelsLoadInBothWindowsCentredWithTheirPanelsAndBadFilesLeaveNoModel()
        {
            using var viewer = new ViewerHost();
            var desktop = ViewerHost.In<MV_LoadModel>(viewer.Desktop);
            var hologram = ViewerHost.In<MV_LoadModel>(viewer.Hologram);
            var ui = ViewerHost.In<UIController>(viewer.Desktop);
            Assert.False(ViewerHost.Field<GameObject>(ui, "hierarchyPanel").activeSelf);

            desktop.LoadModel(viewer.Write("two.obj", ViewerHost.TwoGroupObj));
            Assert.True(ViewerHost.StepUntil(() => desktop.ImportedModelCount == 1 && hologram.ImportedModelCount == 1));
            viewer.Write("part.x3d", "<X3D><Scene><Transform id=\"part\" translation=\"4 4 4\"><Shape DEF=\"part_body\"><Appearance><Material id=\"m\"/></Appearance><Box size=\"2 2 2\"/></Shape></Transform></Scene></X3D>");
            desktop.LoadModel(viewer.Write("part.stp", "ISO-10303-21;"));
            Assert.True(ViewerHost.StepUntil(() => desktop.ImportedModelCount == 2 && hologram.ImportedModelCount == 2));

            foreach (var mvl in new[] { desktop, hologram })
            {
                Assert.Equal(new[] { "two", "part" }, Enumerable.Range(0, 2).Select(i => mvl.GetImportedModel(i).name));
                Assert.Equal(1, mvl.ActiveModelIndex);
                var renderers = mvl.ActiveModel.GetComponentsInChildren<Renderer>();
                Bounds bounds = renderers[0].bounds;
                foreach (var r in renderers)
                {
                    bounds.Encapsulate(r.bounds);
                }
                Assert.True(bounds.center.magnitude < 1e-3f);
                Assert.False(mvl.GetImportedModel(0).activeSelf);
            }
            Assert.Equal(new[] { "two", "part" }, ViewerHost.Field<TMP_Dropdown>(ui, "modelsDropdown").options.Select(o => o.text));
            Assert.Equal(1, ViewerHost.Field<TMP_Dropdown>(ui, "modelsDropdown").value);
            foreach (var panel in new[] { "modelEnvironmentPanel", "hierarchyPanel", "sliceViewPanel" })
            {
                Assert.True(ViewerHost.Field<GameObject>(ui, panel).activeSelf, panel);
            }

            desktop.LoadModel(Path.Combine(viewer.Folder, "missing.obj"));
            desktop.LoadModel(viewer.Write("notes.txt", "not a model"));
            ViewerHost.Steps(10);
            // A file that the CAD kernel refuses ends the load, so importing is possible again.
            desktop.LoadModel(viewer.Write("bad.stp", "not a STEP file"));
            Assert.True(ViewerHost.StepUntil(() => ViewerHost.Field<UnityEngine.UI.Button>(ui, "importModelButton").interactable));
            Assert.Equal(2, desktop.ImportedModelCount);
            Assert.Equal(2, hologram.ImportedModelCount);
            Assert.True(ViewerHost.Field<GameObject>(ui, "loadModelFailedScreen").activeSelf);
        }
    }
}
