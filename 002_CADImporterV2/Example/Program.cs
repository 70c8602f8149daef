using System;
using System.Linq;
using UnityEngine;
using CADImporter_V2;

namespace CADImporterExample
{
    /// <summary>
    /// Opens the import-settings dialog; on Import, imports the file given on the command line
    /// (a STEP file, or the .x3d beside it) and prints the tree, then quits. The dialog is set with
    /// console commands, e.g. "set Slider 8" and "click Bt_Import".
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: CADImporterExample <file.stp|file.x3d>");
                return;
            }
            ExampleAssets.Register();
            ImportSettings dialog = ImportSettings.Instance;
            dialog.Create();
            dialog.ImportAction = () =>
            {
                GameObject scene = CADImporter.Import(args[0], dialog.GetImportSettings());
                Print(scene, "");
                Application.Quit();
            };
            Host.Run();
        }

        public static void Print(GameObject go, string indent)
        {
            if (go == null)
            {
                Console.WriteLine("Nothing was imported.");
                return;
            }
            string line = indent + go.name + " at " + go.transform.localPosition;
            var mesh = go.GetComponent<MeshFilter>()?.sharedMesh;
            if (mesh != null)
            {
                line += ", " + mesh.vertexCount + " vertices in " + mesh.subMeshCount + " submesh(es)";
            }
            var renderer = go.GetComponent<MeshRenderer>();
            if (renderer != null)
            {
                line += ", colours " + string.Join(" ", renderer.sharedMaterials.Select(m => m == null ? "none" : m.color.ToString()));
            }
            var edges = go.GetComponent<EdgesLines>();
            if (edges != null)
            {
                line += ", " + edges.pos.Count + " edge points";
            }
            Console.WriteLine(line);
            foreach (Transform child in go.transform)
            {
                Print(child.gameObject, indent + "  ");
            }
        }
    }
}
