/*
 * Checks the parts tree and its visibility and select toggles in both the desktop and hologram
 * windows. Before loading asm.stp, the test writes an X3D scene named asm.x3d with part A under
 * transform a and part C nested in transforms b and c. The rows and renderers come out as A and C
 * under the asm root. Expect builds every (window, part) pair and steps frames until the predicate
 * holds for all of them. It then asserts each pair separately, so a failure names the window and
 * part.
 */
using System.Linq;
using MireVio.ModelViewer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace ViewerTests
{
    public class HierarchyTests
    {
        /// <summary>
        /// Wraps scene markup in X3D and Scene root elements by plain concatenation, with no
        /// escaping.
        /// </summary>
        public static string X3D(string scene)
        {
            return "<X3D><Scene>" + scene + "</Scene></X3D>";
        }

        /// <summary>
        /// One shape with a material and an IndexedFaceSet. The face set has two triangles, 0 1 2
        /// and 0 2 3, each ended by -1, over four points given as x y z triples.
        /// </summary>
        public static string Shape(string name)
        {
            return "<Shape DEF=\"" + name + "\"><Appearance><Material id=\"m\"/></Appearance><IndexedFaceSet coordIndex=\"0 1 2 -1 0 2 3 -1\"><Coordinate point=\"0 0 0 2 0 0 2 2 1 0 2 3\"/></IndexedFaceSet></Shape>";
        }

        [Fact]
        public void PartsTreeListsRenderedPartsIndentedAndHidesAndSelectsThemInBothWindows()
        {
            using var viewer = new ViewerHost();
            var scenes = new[] { viewer.Desktop, viewer.Hologram };
            var windows = scenes.Select(ViewerHost.In<MV_LoadModel>).ToArray();
            // The selection material is read per scene, so each window is checked against its own
            // handler's material.
            var selected = scenes.Select(s => ViewerHost.In<HierarchyHandler>(s).SelectedMaterial).ToArray();
            viewer.Write("asm.x3d", X3D("<Transform id=\"a\">" + Shape("A") + "</Transform><Transform id=\"b\"><Transform id=\"c\" translation=\"3 0 0\">" + Shape("C") + "</Transform></Transform>"));
            windows[0].LoadModel(viewer.Write("asm.stp", "ISO-10303-21;"));
            Assert.True(ViewerHost.StepUntil(() => windows.All(w => w.ImportedModelCount == 1)));
            Host.Step();
            var content = GameObject.Find("Content").transform;
            // Each row container's first child is the row item itself, and its offsetMin.x is the
            // indent.
            var items = Enumerable.Range(0, content.childCount).Select(i => content.GetChild(i).GetChild(0)).ToArray();
            Assert.Equal(new[] { "asm", "A", "C" }, items.Select(i => i.name));
            // C is nested under two transforms yet indents like A, so the tree shows only the root
            // at 0 and the rendered parts at 25.
            Assert.Equal(new[] { 0f, 25f, 25f }, items.Select(i => ((RectTransform)i).offsetMin.x));

            var parts = windows.Select(w => w.ActiveModel.GetComponentsInChildren<Renderer>()).ToArray();
            Assert.All(parts, p => Assert.Equal(new[] { "A", "C" }, p.Select(r => r.name)));
            // The original shared materials are kept so that deselecting can be checked as
            // restoring exactly these instances.
            var original = parts.Select(p => p.Select(r => r.sharedMaterial).ToArray()).ToArray();
            string Item(string name) => $"Canvas/Left Panel/Hierarchy Panel/Content/{name} Container/{name}";
            void Expect(System.Func<int, int, bool> holds)
            {
                var cases = Enumerable.Range(0, 2).SelectMany(w => Enumerable.Range(0, parts[w].Length).Select(p => (w, p))).ToArray();
                ViewerHost.StepUntil(() => cases.All(c => holds(c.w, c.p)));
                Assert.All(cases, c => Assert.True(holds(c.w, c.p), $"window {c.w} part {c.p}"));
            }

            // Hiding C deactivates part index 1 in both windows and leaves A, at index 0, active.
            Host.Command($"click {Item("C")}/Visibility Toggle");
            Expect((w, p) => parts[w][p].gameObject.activeSelf == (p == 0));
            Host.Command($"click {Item("C")}/Visibility Toggle");
            Expect((w, p) => parts[w][p].gameObject.activeSelf);

            Host.Command($"click {Item("A")}/Select Toggle");
            Expect((w, p) => parts[w][p].sharedMaterial == (p == 0 ? selected[w] : original[w][p]));
            // The selected row's image takes the handler's private selectedColor.
            Assert.Equal(ViewerHost.Field<Color>(ViewerHost.In<HierarchyHandler>(viewer.Desktop), "selectedColor"), items[1].GetComponent<Image>().color);
            Host.Command($"click {Item("A")}/Select Toggle");
            Expect((w, p) => parts[w][p].sharedMaterial == original[w][p]);

            // Selecting the root row gives every part the selection material.
            Host.Command($"click {Item("asm")}/Select Toggle");
            Expect((w, p) => parts[w][p].sharedMaterial == selected[w]);
            Host.Command($"click {Item("asm")}/Select Toggle");
            Expect((w, p) => parts[w][p].sharedMaterial == original[w][p]);

            // A part left hidden is shown again when another model loads; collapsing a row hides
            // its child rows and theirs.
            Host.Command($"click {Item("C")}/Visibility Toggle");
            Expect((w, p) => parts[w][p].gameObject.activeSelf == (p == 0));
            windows[0].LoadModel(System.IO.Path.Combine(System.AppContext.BaseDirectory, "Data", "rig.dae"));
            Assert.True(ViewerHost.StepUntil(() => windows.All(w => w.ImportedModelCount == 2)));
            Expect((w, p) => parts[w][p].gameObject.activeSelf);
            // An extra frame lets the new model's rows exist before the collapse click.
            Host.Step();
            Host.Command($"click {Item("rig")}/Children Toggle");
            Assert.All(new[] { "Base", "Arm" }, row => Assert.False(content.Find($"{row} Container/{row}").gameObject.activeSelf, row));
        }
    }
}
