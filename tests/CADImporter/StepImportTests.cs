/*
 * Checks the STEP import path. A STEP file is converted into an X3D and a log beside it, and the
 * scene is then built from that X3D, so a later import reuses an edited X3D unless useCast forces
 * a fresh conversion. Invalid input yields null and leaves no files behind. TaskImport does the
 * same work but hands the tree to a callback, which fires only while Host.Step pumps the main
 * loop. GetProgress is keyed by the STEP path.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using CADImporter_V2;
using UnityEngine;
using Xunit;

namespace CADImporterTests
{
    public class StepImportTests : CadTestBase
    {
        /// <summary>
        /// Two CARTESIAN_POINT records are enough for the converter to log "Found 2 points." and to
        /// produce a part whose Box scale the first test expects to equal the second point,
        /// (2,4,6).
        /// </summary>
        string WriteStep()
        {
            return Write("part.stp",
                "ISO-10303-21;\nHEADER;\nENDSEC;\nDATA;\n" +
                "#1=CARTESIAN_POINT('',(0.,0.,0.));\n#2=CARTESIAN_POINT('',(2.,4.,6.));\n" +
                "ENDSEC;\nEND-ISO-10303-21;\n");
        }

        [Fact]
        public void Import_ConvertsTheStepThenReadsTheX3DItLeftUnlessUseCast()
        {
            string stp = WriteStep();
            string x3d = Path.Combine(dir, "part.x3d");

            GameObject first = CADImporter.Import(stp, Option());
            // The X3D holds translation "1 2 3", and the scene gets (1,-2,3) because Y is negated
            // on import.
            Near(new Vector3(1, -2, 3), Child(first, "part").localPosition);
            Near(new Vector3(2, 4, 6), Child(first, "part/part_body/Box").localScale);
            // The Box's renderer bounds centre coincides with the part's world position, so the
            // mesh is centred on its transform.
            Near(Child(first, "part").position, Child(first, "part/part_body/Box").GetComponent<MeshRenderer>().bounds.center);
            Assert.True(File.Exists(x3d));
            Assert.Equal(
                new[] { "Reading a STEP file..", "Found 2 points.", "Tessellating shapes (quality 5)..", "Writing X3D..", "Done." },
                File.ReadAllLines(Path.Combine(dir, "part.log")));

            // Changing only the X3D and importing again gives x = 7, which proves the second
            // import read the X3D on disk instead of converting the STEP again.
            File.WriteAllText(x3d, File.ReadAllText(x3d).Replace("translation=\"1 2 3\"", "translation=\"7 2 3\""));
            Near(new Vector3(7, -2, 3), Child(CADImporter.Import(stp, Option()), "part").localPosition);

            // With useCast set, the STEP is converted again, which overwrites the edited X3D back
            // to "1 2 3".
            CADImporterOption cast = Option();
            cast.useCast = true;
            Near(new Vector3(1, -2, 3), Child(CADImporter.Import(stp, cast), "part").localPosition);
            Assert.Contains("translation=\"1 2 3\"", File.ReadAllText(x3d));
        }

        [Fact]
        public void Import_InvalidStepGivesNothingAndWritesNothing()
        {
            string stp = Write("bad.stp", "not a STEP file");

            Assert.Null(CADImporter.Import(stp, Option()));
            // The folder still holds only the input file, so a failed conversion leaves neither an
            // X3D nor a log.
            Assert.Equal(new[] { stp }, Directory.GetFiles(dir));
        }

        [Fact]
        public void TaskImport_CallsBackOnTheMainThreadWithTheTree()
        {
            UseOwnRenderMat();
            string stp = WriteStep();
            int mainThread = Environment.CurrentManagedThreadId;
            int callbackThread = -1;
            GameObject scene = null;
            bool called = false;

            CADImporter.TaskImport(stp, go =>
            {
                callbackThread = Environment.CurrentManagedThreadId;
                scene = go;
                called = true;
            });
            // The callback has not run when TaskImport returns; it is delivered only while
            // Host.Step is pumped below, for at most 10 seconds.
            Assert.False(called);
            var clock = Stopwatch.StartNew();
            while (!called && clock.Elapsed < TimeSpan.FromSeconds(10))
            {
                Host.Step();
                Thread.Sleep(5);
            }

            Assert.True(called);
            Assert.Equal(mainThread, callbackThread);
            Near(new Vector3(1, -2, 3), Child(scene, "part").localPosition);
            Assert.Same(RenderShader, Child(scene, "part/part_body/Box").GetComponent<MeshRenderer>().sharedMaterial.shader);
            // Progress is looked up by the STEP path and points at the log beside it; a path never
            // imported gives null.
            Assert.Equal(Path.Combine(dir, "part.log"), CADImporter.GetProgress(stp).path);
            Assert.Null(CADImporter.GetProgress(Path.Combine(dir, "other.stp")));
        }

        [Fact]
        public void TaskImport_CallsBackWithNothingWhenTheFolderIsMissing()
        {
            GameObject scene = null;
            bool called = false;

            // The "gone" folder does not exist, yet the callback still fires, with a null scene,
            // instead of never being called.
            CADImporter.TaskImport(Path.Combine(dir, "gone", "part.stp"), go =>
            {
                scene = go;
                called = true;
            });
            var clock = Stopwatch.StartNew();
            while (!called && clock.Elapsed < TimeSpan.FromSeconds(5))
            {
                Host.Step();
                Thread.Sleep(5);
            }

            Assert.True(called);
            Assert.Null(scene);
        }
    }
}
