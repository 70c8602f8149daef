/*
 * Copies the WELRONOR side's orbit transform and hologram camera size to the 2D side. On the
 * WELRONOR side, Update sends a MessageOrbitSync envelope over IPC every frame. The 2D side
 * subscribes in Start, applies the received position, rotation and size, and moves its first child
 * back along local z so its perspective camera frames the same size. MV_Environment reads size to
 * scale its rig on the 2D side.
 */
using UnityEngine;

using MireVio;
using MireVio.DualMonitorApplication;

public class MV_OrbitSync : MonoBehaviour
{
    public Camera camera2D;
    public float size;

    private DualMonitorApplicationBaseIPC dma;
    private InterProcessCommunicator ipc;

    private void Start()
    {
		dma = DualMonitorApplicationBaseIPC.GetInCurrentScene( gameObject.scene );
		ipc = dma.ipc;
		if ( dma.Is2D )
			ipc.OnMessageReceived += MessageReceived;
    }

    private void OnDestroy()
    {
		// Uses the same condition as Start, so only the side that subscribed unsubscribes.
		if ( dma.Is2D )
			ipc.OnMessageReceived -= MessageReceived;
    }

    private void Update()
    {
		if ( dma.IsWELRONOR )
		{
			// Sent every frame, whether or not anything has changed.
			MessageOrbitSync message = new MessageOrbitSync(){
				rotation = transform.rotation,
				position = transform.position,
				size = HologramCamera.Instance.CameraProperties.Size
			};
			ipc.SendData( message.AsMessageObjectString() );
		}
    }

    private void MessageReceived( string message )
    {
		try
		{
			if ( dma.Is2D )
			{
				MV_LoadModel.MessageObject messageObject = JsonUtility.FromJson<MV_LoadModel.MessageObject>(message);

				if ( messageObject.type == "MessageOrbitSync" )
				{
					MessageOrbitSync messageTransformUpdate = JsonUtility.FromJson<MessageOrbitSync>(messageObject.data);

					transform.position = messageTransformUpdate.position;
					transform.rotation = messageTransformUpdate.rotation;
					size = messageTransformUpdate.size;
					// Distance is size / tan(fov/2). For example, a size of 5 with a 60 degree
					// field of view gives 5 / 0.577 ≈ 8.66. The first child must exist.
					float distance = messageTransformUpdate.size / Mathf.Tan(0.5f * camera2D.fieldOfView * Mathf.Deg2Rad);
					transform.GetChild(0).localPosition = Vector3.back * distance;
				}
			}
		}
		catch {}
    }

    /// <summary>
    /// JsonUtility serializes its public fields. AsMessageObjectString nests that JSON as the data
    /// string of an envelope, which matches the two-step parse in MessageReceived.
    /// </summary>
    public class MessageOrbitSync
    {
        public Quaternion rotation;
        public Vector3 position;
        public float size;

        public const string typeName = "MessageOrbitSync";
        public string AsMessageObjectString()
        {
            return JsonUtility.ToJson(new MV_LoadModel.MessageObject()
            {
                type = typeName,
                data = JsonUtility.ToJson(this)
            });
        }
    }
}
