/*
 * Tests two static helpers of CADImporter, SetCADScene, which turns X3D text into a GameObject
 * tree, and SetMaterialRenderingMode, plus the EdgesLines component, whose lines show up in
 * Host.DrawnLines once a frame has run. No file is written; only the X3D wrapper, the render
 * shader and the comparison helpers come from the base class.
 */
using System.Collections.Generic;
using System.Linq;
using CADImporter_V2;
using UnityEngine;
using Xunit;
using static CADImporter_V2.CADImporter;
using static CADImporter_V2.CADImporterOption;

namespace CADImporterTests
{
    public class SceneAndRenderingTests : CadTestBase
    {
        /// <summary>
        /// All three are enabled before each rendering-mode case, so the check shows that a mode
        /// turns off the keywords it does not use.
        /// </summary>
        static readonly string[] Keywords = { "_ALPHATEST_ON", "_ALPHABLEND_ON", "_ALPHAPREMULTIPLY_ON" };

        [Theory]
        [InlineData(UpAxis.Z_Up, 270, 0, 0)]
        [InlineData(UpAxis.Y_Up, 0, 90, 180)]
        [InlineData(UpAxis.X_Up, 0, 0, 90)]
        public void SetCADScene_BuildsTheTextUnderARootTurnedToTheUpAxis(UpAxis axis, float x, float y, float z)
        {
            CADImporterOption option = Option();
            option.upAxis = axis;

            GameObject scene = SetCADScene(X3D("<Transform id=\"t\" translation=\"1 2 3\"><Shape DEF=\"s\"><Box size=\"1 2 3\"/></Shape></Transform>"), option);

            Assert.Equal("Scene", scene.name);
            // The X3D translation 1 2 3 comes out with Y negated, and the Box size becomes the
            // local scale of the Box object under the shape.
            Near(new Vector3(1, -2, 3), Child(scene, "t").localPosition);
            Near(new Vector3(1, 2, 3), Child(scene, "t/s/Box").localScale);
            // The up axis shows only in the root's rotation; NearAngles accepts, for example, -90
            // where 270 is expected.
            NearAngles(new Vector3(x, y, z), scene.transform.localEulerAngles);
        }

        [Fact]
        public void EdgesLines_DrawsItsChainAfterAFrameMirroredInY()
        {
            var go = new GameObject("edges");
            go.transform.position = new Vector3(10, 0, 0);
            var edges = go.AddComponent<EdgesLines>();
            edges.lineColor = Color.red;
            edges.pos = new List<Vector3> { new Vector3(1, 2, 3), new Vector3(4, 5, 6), new Vector3(float.NaN, float.NaN, float.NaN), new Vector3(7, 8, 9) };

            Host.Step();

            var lines = Host.DrawnLines;
            // Four points give three segments between neighbours; the NaN point is not skipped but
            // ends one segment and starts the next.
            Assert.Equal(3, lines.Count);
            // Each point is mirrored in Y and then moved by the object's position: (1, 2, 3)
            // becomes (1, -2, 3) plus (10, 0, 0), so (11, -2, 3).
            Near(new Vector3(11, -2, 3), lines[0].from);
            Near(new Vector3(14, -5, 6), lines[0].to);
            Near(new Vector3(14, -5, 6), lines[1].from);
            Assert.True(float.IsNaN(lines[1].to.x) && float.IsNaN(lines[2].from.y));
            Near(new Vector3(17, -8, 9), lines[2].to);
            Assert.All(lines, l => Assert.Equal(Color.red, l.color));
        }

        [Theory]
        [InlineData(RenderingMode.Opaque, 1, 0, 1, null, 2000)]
        [InlineData(RenderingMode.Cutout, 1, 0, 1, "_ALPHATEST_ON", 2450)]
        [InlineData(RenderingMode.Fade, 5, 10, 0, "_ALPHABLEND_ON", 3000)]
        [InlineData(RenderingMode.Transparent, 1, 10, 0, "_ALPHAPREMULTIPLY_ON", 3000)]
        public void SetMaterialRenderingMode_SetsBlendDepthKeywordsAndQueue(RenderingMode mode, int src, int dst, int zWrite, string keyword, int queue)
        {
            // The queue starts at 1234 so that every mode must overwrite it.
            var material = new Material(RenderShader) { renderQueue = 1234 };
            foreach (string k in Keywords)
            {
                material.EnableKeyword(k);
            }

            SetMaterialRenderingMode(material, mode);

            Assert.Equal(src, material.GetInt("_SrcBlend"));
            Assert.Equal(dst, material.GetInt("_DstBlend"));
            Assert.Equal(zWrite, material.GetInt("_ZWrite"));
            // Keywords are checked in array order, so Opaque must leave all three off and each
            // other mode exactly its own one on.
            Assert.Equal(keyword == null ? new string[0] : new[] { keyword }, Keywords.Where(material.IsKeywordEnabled));
            Assert.Equal(queue, material.renderQueue);
        }
    }
}
