using System;
using System.IO;
using CADImporter_V2;
using CADImporterExample;
using UnityEngine;
using Xunit;

namespace CADImporterTests
{
    public abstract class CadTestBase : IDisposable
    {
        protected readonly string dir;

        protected CadTestBase()
        {
            // Clears what the previous test left in the process-wide Host before the assets are
            // registered again.
            Host.Reset();
            ExampleAssets.Register();
            dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            try
            {
                // Only IOException is swallowed, so a file still held open does not fail the test;
                // other errors still propagate.
                Directory.Delete(dir, true);
            }
            catch (IOException)
            {
            }
        }

        protected static void UseOwnRenderMat()
        {
            Host.RegisterAsset(new Material(Shader.Find("CADImporterTests/Render")) { name = "RenderMat" }, "Materials/RenderMat");
        }

        /// <summary>
        /// Reads the shader of whatever material is registered under Materials/RenderMat; if none
        /// is, Load gives null and this throws NullReferenceException.
        /// </summary>
        protected static Shader RenderShader => Resources.Load<Material>("Materials/RenderMat").shader;

        protected static CADImporterOption Option(bool physical = true, bool metallic = false)
        {
            return new CADImporterOption { renderShader = RenderShader, usePhysicalMaterialColor = physical, useMetallic = metallic };
        }

        protected static string X3D(string scene)
        {
            return "<X3D profile=\"Interchange\" version=\"3.3\"><Scene>" + scene + "</Scene></X3D>";
        }

        protected string Write(string name, string text)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        protected GameObject ImportX3D(string scene, CADImporterOption option = null)
        {
            // The text goes to model.x3d, while Import is given the path of model.stp in the same
            // folder.
            Write("model.x3d", X3D(scene));
            return CADImporter.Import(Path.Combine(dir, "model.stp"), option ?? Option());
        }

        protected static Transform Child(GameObject root, string path)
        {
            Transform t = root.transform.Find(path);
            // Fails with the missing path named, rather than with a null reference further on.
            Assert.True(t != null, "missing " + path);
            return t;
        }

        protected static void Near(Vector3 expected, Vector3 actual)
        {
            Assert.True((expected - actual).magnitude < 1e-3f, "expected " + expected + " but was " + actual);
        }

        protected static void Near(Color expected, Color actual, bool withAlpha = true)
        {
            // Sums the absolute channel differences, alpha left out when withAlpha is false, and
            // the sum must stay under 0.001.
            float delta = Math.Abs(expected.r - actual.r) + Math.Abs(expected.g - actual.g) + Math.Abs(expected.b - actual.b);
            delta += withAlpha ? Math.Abs(expected.a - actual.a) : 0;
            Assert.True(delta < 1e-3f, "expected " + expected + " but was " + actual);
        }

        protected static void NearAngles(Vector3 expected, Vector3 actual)
        {
            for (int i = 0; i < 3; i++)
            {
                // C#'s % keeps the dividend's sign, so adding 540 before the second % makes it
                // positive and the result lands in -180..180: expected 270 and actual -90 give
                // (360 % 360 + 540) % 360 - 180 = 0.
                float delta = Math.Abs(((expected[i] - actual[i]) % 360 + 540) % 360 - 180);
                Assert.True(delta < 0.01f, "expected angles " + expected + " but were " + actual);
            }
        }
    }
}
