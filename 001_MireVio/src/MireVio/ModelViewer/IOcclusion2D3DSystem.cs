using MireVio.Toolkit;
using UnityEngine;
using UnityEngine.Experimental.Rendering;

namespace MireVio.ModelViewer {
    [System.Serializable]
    public enum Occlusion2D3DMode {
        /// <summary>
        /// None turns occlusion off. SingleView and MultiView select how many views are rendered
        /// for it.
        /// </summary>
        None,
        SingleView,
        MultiView
    }

    public interface IOcclusion2D3DSystem : ISystem {
        /// <summary>
        /// The occlusion quilt camera mask layer.
        /// Use this number in Unity tags to affix it to individual object occlusion settings.
        /// </summary>
        int OcclusionLayer { get; }

        Occlusion2D3DMode OcclusionMode { get; set; }

        // UI -> SHADER CLUES

        /// <summary>
        /// These values act as a parameter to the unity shader, scaling the UVs of the UI image, which are then used to produce the hologram
        /// </summary>

        //UV Scaler
        Vector2 LKGUVScale { get; set; }
        //UV Offset
        Vector2 LKGUVOffset { get; set; }

        float LKGZOffset { get; set; }

        //TRANSFORM THE UV OF THE UI IMAGE TO THE ACTUAL UV OF THE 3D MODEL
        /// <summary>
        /// returns an offset uv through a mathematical extrapolation using (quilt) viewtexture resolution, and rounding down to allow it to sample the correct pixel
        /// </summary>
        /// <param name="uvOn2D"></param>
        Vector2 Transform2DTo3DUVs(Vector2 uvOn2D);
        /// <summary>
        /// Rect form of Transform2DTo3DUVs, with the rect packed into a Vector4.
        /// </summary>
        Vector4 Transform2DTo3DUVRect(Vector4 uvRectOn2D);

        /// <summary>
        /// The source screen size is passed in, so positions from any resolution can be mapped into
        /// the 3D view.
        /// </summary>
        Vector2 Transform2DTo3DMousePosition(Vector2 mousePositionOn2D, int fromScreenWidth, int fromScreenHeight);

        /// <summary>
        /// Must be called again whenever calibration, quilt settings or camera parameters change,
        /// so the UV transforms stay consistent.
        /// </summary>
        void SetOcclusionQuiltParams(Calibration calibration, QuiltSettings quiltSettings, float fieldOfView, float focalPlane, float hologramCameraSize);

        GraphicsFormat GetOcclusionTextureFormat(bool singleChannel);
    }
}
