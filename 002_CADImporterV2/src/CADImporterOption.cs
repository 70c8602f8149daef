/*
 * Holds the choices for one CAD import: up axis, mesh resolution kept within 0 to 10, edge, GDT,
 * colour, metallic and cast flags, and the shader to render with; the settings panel builds one of
 * these from its controls.
 */
using UnityEngine;


namespace CADImporter_V2 {
    public class CADImporterOption {
        [Range(0, 10)]
        private int MeshResolution = 5;
        public int meshResolution {
            get {
                return MeshResolution;
            }
            // Clamps the input: 12 stores 10, 7 stores 7, and -3 goes back through this setter as
            // 0 and then stores 0.
            set {
                if (value > 10) {
                    MeshResolution = 10;
                }
                else if (value < 0) {
                    meshResolution = 0;
                }
                else {
                    MeshResolution = value;
                }
            }
        }
        public UpAxis upAxis = UpAxis.Z_Up;
        [Tooltip("If you use Fbx sdk to export and save the model, because fbx sdk itself uses a physical color, not on the switch, otherwise, there will be a difference in the exported model color")]
        public bool usePhysicalMaterialColor = true;
        public bool useEdge = true;
        public bool useGDT = true;
        public bool useMetallic = false;
        public bool useCast = false;
        public Shader renderShader;
        public enum UpAxis {
            X_Up = 0,
            Y_Up = 1,
            Z_Up = 2
        }
    }
}
