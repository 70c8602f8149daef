/*
 * Declares an empty MonoBehaviour with no fields or methods of its own.
 */
namespace MireVio.ModelViewer {
  public class OccluderIgnore2D3D : UnityEngine.MonoBehaviour {
  }
}
