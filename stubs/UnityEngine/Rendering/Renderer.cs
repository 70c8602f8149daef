// Stand-in of the engine's MeshFilter and renderers (the engine is not available here): data only.
// `mesh` and `material` make an instance on first access, as the engine does.
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class MeshFilter : Component
    {
        [SerializeField] private Mesh m_Mesh;
        bool ownsMesh;

        public Mesh sharedMesh
        {
            get { return m_Mesh; }
            set
            {
                m_Mesh = value;
                ownsMesh = false;
            }
        }

        public Mesh mesh
        {
            get
            {
                // A filter with no mesh gives null here, unlike Unity, which creates and assigns a
                // new empty mesh.
                if (m_Mesh != null && !ownsMesh)
                {
                    m_Mesh = m_Mesh.Copy();
                    ownsMesh = true;
                }
                return m_Mesh;
            }
            set
            {
                m_Mesh = value;
                ownsMesh = true;
            }
        }
    }

    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private Material[] m_Materials = new Material[0];
        bool[] owned = new bool[0];

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        /// <summary>
        /// Starts at Off here, the enum's zero, while a renderer added in Unity starts at On.
        /// </summary>
        public ShadowCastingMode shadowCastingMode { get; set; }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                if (m_Materials.Length == 0)
                {
                    m_Materials = new Material[1];
                }
                m_Materials[0] = value;
                SetOwned(0, false);
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set
            {
                m_Materials = (Material[])value.Clone();
                owned = new bool[m_Materials.Length];
            }
        }

        public Material material
        {
            get
            {
                Instance(0);
                return sharedMaterial;
            }
            set
            {
                sharedMaterial = value;
                SetOwned(0, true);
            }
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < m_Materials.Length; i++)
                {
                    Instance(i);
                }
                return sharedMaterials;
            }
            set
            {
                sharedMaterials = value;
                owned = Enumerable.Repeat(true, m_Materials.Length).ToArray();
            }
        }

        void SetOwned(int index, bool value)
        {
            if (owned.Length != m_Materials.Length)
            {
                System.Array.Resize(ref owned, m_Materials.Length);
            }
            owned[index] = value;
        }

        void Instance(int index)
        {
            if (index < m_Materials.Length && m_Materials[index] != null && !(index < owned.Length && owned[index]))
            {
                m_Materials[index] = new Material(m_Materials[index]) { name = m_Materials[index].name + " (Instance)" };
                SetOwned(index, true);
            }
        }

        protected virtual Mesh BoundsMesh
        {
            get { return GetComponent<MeshFilter>()?.sharedMesh; }
        }

        /// <summary>
        /// The world box around the mesh bounds.
        /// </summary>
        public Bounds bounds
        {
            get
            {
                Mesh mesh = BoundsMesh;
                if (mesh == null)
                {
                    return new Bounds(transform.position, Vector3.zero);
                }
                Bounds local = mesh.bounds;
                Matrix4x4 m = transform.localToWorldMatrix;
                var world = new Bounds(m.MultiplyPoint3x4(local.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    var corner = new Vector3(i % 2 == 0 ? local.min.x : local.max.x, (i / 2) % 2 == 0 ? local.min.y : local.max.y, i / 4 == 0 ? local.min.z : local.max.z);
                    world.Encapsulate(m.MultiplyPoint3x4(corner));
                }
                return world;
            }
        }
    }

    public sealed class MeshRenderer : Renderer
    {
    }

    public sealed class SkinnedMeshRenderer : Renderer
    {
        [SerializeField] private Transform[] m_Bones = new Transform[0];

        public Transform[] bones
        {
            get { return m_Bones; }
            set { m_Bones = value; }
        }

        [field: SerializeField] public Mesh sharedMesh { get; set; }

        protected override Mesh BoundsMesh
        {
            get { return sharedMesh; }
        }
    }
}
