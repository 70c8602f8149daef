/*
 * A marker that makes UIOccluder2D3D count its RectTransform as occluding, whatever Image it has.
 */
using UnityEngine;

namespace MireVio.ModelViewer.UI
{
    public class InvisibleUIOccluder2D3D : MonoBehaviour
    {
    }
}
