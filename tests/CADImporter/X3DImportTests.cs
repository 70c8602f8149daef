/*
 * Builds scenes from X3D text and checks how nodes become GameObjects. Y is negated on positions
 * and vertices, triangle winding is reversed, and the root named "Scene" is turned to 270 degrees
 * about X. Per-vertex colours split a face set into one submesh and one material per colour group,
 * while an Appearance material is shared by id within one import. Edge line sets attach to the
 * shape they name, USE copies share meshes and materials, and GD&T groups are sorted into category
 * children.
 */
using System.Linq;
using CADImporter_V2;
using UnityEngine;
using Xunit;

namespace CADImporterTests
{
    public class X3DImportTests : CadTestBase
    {
        /// <summary>
        /// Two triangles, each with its own flat colour: the first three vertices are (0.5,0,0) and
        /// the last three (0,0.5,0), so the shape splits into two submeshes.
        /// </summary>
        const string TwoColourFaces =
            "<IndexedFaceSet coordIndex=\"0 1 2 -1 3 4 5 -1\">" +
            "<Coordinate point=\"0 1 0 2 1 0 0 3 0 5 1 1 6 1 1 5 2 1\"/>" +
            "<Color color=\"0.5 0 0 0.5 0 0 0.5 0 0 0 0.5 0 0 0.5 0 0 0.5 0\"/></IndexedFaceSet>";

        const string Triangle = "<IndexedFaceSet coordIndex=\"0 1 2 -1\"><Coordinate point=\"0 0 0 1 0 0 0 1 0\"/></IndexedFaceSet>";

        [Fact]
        public void Import_ReadsTheX3DBesideTheStepName()
        {
            // An empty file gives the ImageTexture url an existing path; the test only checks that
            // a main texture ends up set.
            string png = Write("t.png", "");
            GameObject scene = ImportX3D(
                "<Transform id=\"asm\" translation=\"1 2 3\" rotation=\"1 0 0 0.5235988\" scale=\"2 2 2\"><Group>" +
                "<Transform id=\"part\" translation=\"0 4 0\">" +
                "<Shape DEF=\"body\"><Appearance><Material id=\"unused\" diffuseColor=\"0 0 1\"/></Appearance>" + TwoColourFaces + "</Shape>" +
                "<Shape DEF=\"body_edges\"><IndexedLineSet coordIndex=\"0 1 -1 3\"><Coordinate point=\"9 9 9\"/></IndexedLineSet></Shape>" +
                "</Transform></Group></Transform>" +
                "<Transform id=\"glass\"><Shape DEF=\"pane\"><Appearance>" +
                "<Material id=\"glassMat\" diffuseColor=\"0.5 0.5 0.5\" transparency=\"0.3\"/></Appearance>" + Triangle + "</Shape></Transform>" +
                "<Shape DEF=\"css\"><Appearance><CommonSurfaceShader id=\"cssMat\" diffuseFactor=\"0.5 0.5 0.5\"/>" +
                "<ImageTexture url=\"" + png + "\"/></Appearance>" + Triangle + "</Shape>" +
                "<Transform id=\"copy\" translation=\"9 0 0\"><Group USE=\"part\"/></Transform>" +
                "<Group DEF=\"GD&T\"><Group DEF=\"Dimension_1\"/><Group DEF=\"FCF_1\"/><Group DEF=\"Note_1\"/>" +
                "<Group DEF=\"Datum_A\"/><Group DEF=\"Text_1\"/></Group>");

            Assert.Equal("Scene", scene.name);
            // The rotation "1 0 0 0.5235988" is 30 degrees about X; with Y mirrored it becomes -30
            // degrees, read back as 330.
            NearAngles(new Vector3(270, 0, 0), scene.transform.localEulerAngles);
            Transform asm = Child(scene, "asm");
            Near(new Vector3(1, -2, 3), asm.localPosition);
            NearAngles(new Vector3(330, 0, 0), asm.localEulerAngles);
            Near(new Vector3(2, 2, 2), asm.localScale);
            Assert.Equal(1, asm.childCount);
            Near(new Vector3(0, -4, 0), Child(scene, "asm/part").localPosition);
            Assert.Equal(1, Child(scene, "asm/part").childCount);

            Transform body = Child(scene, "asm/part/body");
            Mesh mesh = body.GetComponent<MeshFilter>().sharedMesh;
            // Each vertex keeps X and Z and negates Y: point (0,1,0) becomes (0,-1,0), and
            // coordIndex "0 1 2" becomes triangle 0 2 1.
            Assert.Equal(new[] { new Vector3(0, -1, 0), new Vector3(2, -1, 0), new Vector3(0, -3, 0), new Vector3(5, -1, 1), new Vector3(6, -1, 1), new Vector3(5, -2, 1) }, mesh.vertices);
            Assert.Equal(2, mesh.subMeshCount);
            Assert.Equal(new[] { 0, 2, 1 }, mesh.GetTriangles(0));
            Assert.Equal(new[] { 3, 5, 4 }, mesh.GetTriangles(1));
            Material[] materials = body.GetComponent<MeshRenderer>().sharedMaterials;
            // The Appearance Material "unused" does not appear, because the face colours decide
            // the materials; they are named after the shape DEF with a 1-based group suffix.
            Assert.Equal(new[] { "body_1", "body_2" }, materials.Select(m => m.name));
            Assert.All(materials, m => Assert.Same(RenderShader, m.shader));
            // A colour of 0.5 is expected as 0.7354, the sRGB encoding of linear 0.5, under the
            // default options.
            Near(new Color(0.7354f, 0, 0), materials[0].color, false);
            Near(new Color(0, 0.7354f, 0), materials[1].color, false);
            // The body_edges shape becomes no node of its own. Its indices are read against the
            // body's coordinates without the Y flip, so "0 1 -1 3" gives (0,1,0), (2,1,0), a NaN
            // break for -1 and (5,1,1); its own point "9 9 9" is not used.
            var edges = body.GetComponent<EdgesLines>();
            Assert.Equal(new Vector3(0, 1, 0), edges.pos[0]);
            Assert.Equal(new Vector3(2, 1, 0), edges.pos[1]);
            Assert.True(float.IsNaN(edges.pos[2].x) && float.IsNaN(edges.pos[2].y) && float.IsNaN(edges.pos[2].z));
            Assert.Equal(new Vector3(5, 1, 1), edges.pos[3]);
            Assert.Equal(Color.black, edges.lineColor);

            Material glass = Child(scene, "glass/pane").GetComponent<MeshRenderer>().sharedMaterial;
            Assert.Equal("glassMat", glass.name);
            // A transparency of 0.3 gives alpha 0.7, the transparent queue 3000, premultiplied
            // alpha and no depth writes; the opaque CommonSurfaceShader below stays at 2000.
            Near(new Color(0.7354f, 0.7354f, 0.7354f, 0.7f), glass.color);
            Assert.Equal(3000, glass.renderQueue);
            Assert.True(glass.IsKeywordEnabled("_ALPHAPREMULTIPLY_ON"));
            Assert.Equal(0, glass.GetInt("_ZWrite"));
            Material css = Child(scene, "css").GetComponent<MeshRenderer>().sharedMaterial;
            // For a CommonSurfaceShader, diffuseFactor takes the place of diffuseColor, with the
            // same 0.5 to 0.7354 conversion.
            Near(new Color(0.7354f, 0.7354f, 0.7354f, 1), css.color);
            Assert.Equal(2000, css.renderQueue);
            Assert.NotNull(css.mainTexture);

            Transform copy = Child(scene, "copy");
            Assert.Equal(1, copy.childCount);
            Transform copyBody = Child(scene, "copy/body");
            // The copy of "part" brings its children but not part's own translation, so the body
            // sits at the origin of "copy".
            Near(Vector3.zero, copyBody.localPosition);
            // The copy reuses the same mesh instance and the same materials rather than building
            // new ones, and it keeps all four edge positions.
            Assert.Same(mesh, copyBody.GetComponent<MeshFilter>().sharedMesh);
            Assert.Equal(materials, copyBody.GetComponent<MeshRenderer>().sharedMaterials);
            Assert.Equal(4, copyBody.GetComponent<EdgesLines>().pos.Count);

            Transform gdt = Child(scene, "GD&T");
            // Each GD&T group lands under a category child chosen from its name, and Text_1,
            // matching none, lands in "Undefinde". The category names are compared exactly as the
            // importer writes them.
            Assert.Equal(new[] { "Datum", "Dimension", "Feature Control Frame", "Node", "Undefinde" }, gdt.Cast<Transform>().Select(t => t.name));
            Child(scene, "GD&T/Dimension/Dimension_1");
            Child(scene, "GD&T/Feature Control Frame/FCF_1");
            Child(scene, "GD&T/Node/Note_1");
            Child(scene, "GD&T/Datum/Datum_A");
            Child(scene, "GD&T/Undefinde/Text_1");
        }

        [Theory]
        [InlineData(true, false, 0.7354f, 0f, 0f, 0f, 0f)]
        [InlineData(false, true, 0.5f, 0.9f, 0.8f, 1f, 0.5f)]
        public void Import_ColourAndMetalOptionsReachEveryMaterial(bool physical, bool metallic, float grey, float groupMetal, float groupGloss, float metal, float gloss)
        {
            GameObject scene = ImportX3D(
                "<Shape DEF=\"body\">" + TwoColourFaces + "</Shape>" +
                "<Shape DEF=\"plain\"><Appearance><Material id=\"m\" diffuseColor=\"0.5 0.5 0.5\" specularColor=\"1 0 0\" " +
                "shininess=\"0.25\" emissiveColor=\"0.1 0.2 0.3\"/></Appearance>" + Triangle + "</Shape>",
                Option(physical, metallic));

            Material[] groups = Child(scene, "body").GetComponent<MeshRenderer>().sharedMaterials;
            Near(new Color(grey, 0, 0), groups[0].color, false);
            Assert.All(groups, m => Assert.Equal(groupMetal, m.GetFloat("_Metallic")));
            Assert.All(groups, m => Assert.Equal(groupGloss, m.GetFloat("_Glossiness")));
            Material plain = Child(scene, "plain").GetComponent<MeshRenderer>().sharedMaterial;
            Near(new Color(grey, grey, grey, 1), plain.color);
            Assert.Equal(metal, plain.GetFloat("_Metallic"), 3);
            Assert.Equal(gloss, plain.GetFloat("_Glossiness"), 3);
            // The emissive colour passes through unconverted under both option sets.
            Near(new Color(0.1f, 0.2f, 0.3f), plain.GetColor("_EmissionColor"));
            Assert.Equal(2000, plain.renderQueue);
        }

        [Fact]
        public void FaceSet_GroupsTrianglesByTheirFirstVertexColour()
        {
            GameObject scene = ImportX3D(
                "<Shape DEF=\"body\"><Appearance><Material id=\"shared\"/></Appearance>" +
                "<IndexedFaceSet coordIndex=\"0 1 2 -1 3 4 5 -1 0 1 2 -1 3 0 1 -1 6 0 1 -1 0 1\">" +
                "<Coordinate point=\"0 0 0 1 0 0 0 1 0 2 0 0 3 0 0 2 1 0 4 0 0\"/>" +
                "<Color color=\"1 0 0 1 0 0 1 0 0 0 1 0 0 1 0 0 1 0 0 0 1\"/></IndexedFaceSet></Shape>" +
                "<Shape DEF=\"mono\"><Appearance><Material id=\"shared\"/></Appearance>" +
                "<IndexedFaceSet coordIndex=\"0 1 2 -1\"><Coordinate point=\"0 0 0 1 0 0 0 1 0\"/>" +
                "<Color color=\"0 0 1 0 0 1 0 0 1\"/></IndexedFaceSet></Shape>" +
                "<Shape DEF=\"plain\"><Appearance><Material id=\"shared\"/></Appearance>" + Triangle + "</Shape>");

            Mesh mesh = Child(scene, "body").GetComponent<MeshFilter>().sharedMesh;
            // Vertices are not shared between triangles: five triangles give 15 vertices, each
            // with its own colour.
            Assert.Equal(15, mesh.vertexCount);
            Assert.Equal(15, mesh.colors.Length);
            Assert.Equal(2, mesh.subMeshCount);
            // Triangles starting at red vertex 0 fill the first submesh, and the later groups fill
            // the second, each with its winding reversed.
            Assert.Equal(new[] { 0, 2, 1, 6, 8, 7 }, mesh.GetTriangles(0));
            Assert.Equal(new[] { 3, 5, 4, 9, 11, 10, 12, 14, 13 }, mesh.GetTriangles(1));
            Assert.Equal(new[] { "body_1", "body_2" }, Child(scene, "body").GetComponent<MeshRenderer>().sharedMaterials.Select(m => m.name));

            // A face set whose vertices all share one colour gets a single material, named from
            // the Appearance material id rather than from the shape.
            Material mono = Child(scene, "mono").GetComponent<MeshRenderer>().sharedMaterials.Single();
            Assert.Equal("shared", mono.name);
            // Within one import the same material id maps to one Material instance, while a
            // separate import builds a new one.
            Assert.Same(mono, Child(scene, "plain").GetComponent<MeshRenderer>().sharedMaterial);
            Assert.NotSame(mono, Child(ImportX3D("<Shape DEF=\"plain\"><Appearance><Material id=\"shared\"/></Appearance>" + Triangle + "</Shape>"), "plain").GetComponent<MeshRenderer>().sharedMaterial);
        }

        [Fact]
        public void ReadNode_FlattensGroupsAndPlacesShapesAndLines()
        {
            // The outer unnamed Group vanishes and Asm_sub is flattened into Asm, so t1 becomes a
            // direct child of Asm while SubAsm stays a node.
            GameObject scene = ImportX3D(
                "<Group><Group DEF=\"Asm\">" +
                "<Group DEF=\"Asm_sub\"><Transform id=\"t1\"/></Group>" +
                "<Group DEF=\"SubAsm\"><Transform id=\"t2\"/></Group>" +
                "</Group></Group>" +
                "<Transform id=\"c\"><Group USE=\"nowhere\"/></Transform>" +
                "<Shape DEF=\"ab\">" + Triangle + "</Shape>" +
                "<Shape DEF=\"lone_edges\"><IndexedLineSet coordIndex=\"0 1\"><Coordinate point=\"0 0 0 1 1 1\"/></IndexedLineSet></Shape>" +
                "<Shape><Appearance DEF=\"look\"><Material emissiveColor=\"1 0 0\"/></Appearance>" +
                "<IndexedLineSet coordIndex=\"0 1 -1 1 2\"><Coordinate point=\"0 0 0 1 2 3 4 5 6\"/></IndexedLineSet></Shape>" +
                "<Shape><Appearance USE=\"look\"/><IndexedLineSet coordIndex=\"0 1\"><Coordinate point=\"0 0 0 1 1 1\"/></IndexedLineSet></Shape>");

            // lone_edges has no "lone" shape to attach to and yields no object. The two unnamed
            // line shapes become "Line_1" and "look".
            Assert.Equal(new[] { "Asm", "c", "ab", "Line_1", "look" }, scene.transform.Cast<Transform>().Select(t => t.name));
            Assert.Equal(new[] { "t1", "SubAsm" }, Child(scene, "Asm").Cast<Transform>().Select(t => t.name));
            Child(scene, "Asm/SubAsm/t2");
            // USE="nowhere" names no DEF, so "c" ends up empty instead of the import failing.
            Assert.Equal(0, Child(scene, "c").childCount);
            Assert.Equal(3, Child(scene, "ab").GetComponent<MeshFilter>().sharedMesh.vertexCount);

            var line = Child(scene, "Line_1").GetComponent<EdgesLines>();
            // A stand-alone line set keeps its own coordinates unflipped: "0 1 -1 1 2" gives five
            // entries, with a NaN break in the middle and (4,5,6) last.
            Assert.Equal(5, line.pos.Count);
            Assert.Equal(new Vector3(1, 2, 3), line.pos[1]);
            Assert.True(float.IsNaN(line.pos[2].x));
            Assert.Equal(new Vector3(4, 5, 6), line.pos[4]);
            // The line colour comes from the Appearance's emissiveColor, and the shape that reuses
            // "look" through USE gets the same red.
            Assert.Equal(Color.red, line.lineColor);
            Assert.Equal(Color.red, Child(scene, "look").GetComponent<EdgesLines>().lineColor);
        }
    }
}
