using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace CADImporter_V2 {
    /// <summary>
    /// 边缘渲染脚本，详细参考Unity官方文档 https://docs.unity3d.com/Manual/GraphicsPrimitives.html
    /// </summary>
    [ExecuteInEditMode]
    public class EdgesLines : MonoBehaviour {
        [HideInInspector]
        public List<Vector3> pos;
        private Material lineMaterial;
        public Color lineColor = Color.black;
      
        private void Start() {

        }

        /// <summary>
        /// The hidden material is released here; OnRenderObject builds it again when drawing
        /// resumes.
        /// </summary>
        private void OnDisable() {
            if (lineMaterial) {
                DestroyImmediate(lineMaterial);
            }
        }

        /// <summary>
        /// The material is built once and kept across calls. HideAndDontSave keeps it out of the
        /// scene and out of saving, which matters because this also runs in edit mode.
        /// </summary>
        public void OnRenderObject() {
            if (!lineMaterial) {
                // Unity has a built-in shader that is useful for drawing
                // simple colored things.
                Shader shader = Shader.Find("Hidden/Internal-Colored");
                lineMaterial = new Material(shader);
                lineMaterial.hideFlags = HideFlags.HideAndDontSave;
                // Turn on alpha blending
                lineMaterial.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                lineMaterial.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                // Turn backface culling off
                lineMaterial.SetInt("_Cull", (int)UnityEngine.Rendering.CullMode.Off);
                // Turn off depth writes
                lineMaterial.SetInt("_ZWrite", 0);
            }

            CreateLines();
        }

        public void CreateLines() {


            // Apply the line material
            lineMaterial.SetPass(0);

            // The push and pop pair limits the transform change to these lines, so drawing that
            // follows is not affected.
            GL.PushMatrix();
            // Set transformation matrix for drawing to
            // match our transform
            GL.MultMatrix(transform.localToWorldMatrix);
            // Draw lines

            GL.Begin(GL.LINES);
            GL.Color(lineColor);
            // Each point joins the next one, so the list draws as one connected chain. With 0 or 1
            // points nothing is drawn.
            for (int i = 0; i < pos.Count - 1; i++) {
                // Y is flipped on every vertex, so a point (1, 2, 3) is drawn at (1, -2, 3) in
                // local space.
                GL.Vertex3(pos[i].x, -pos[i].y, pos[i].z);
                GL.Vertex3(pos[i + 1].x, -pos[i + 1].y, pos[i + 1].z);
            }
            GL.End();

            GL.PopMatrix();
        }

    }
}
