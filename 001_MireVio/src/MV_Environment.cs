/*
 * Keeps an environment rig (spotlight, reflection probe, backgrounds, skybox and depth of field)
 * attached to the camera pivot and scaled with the camera size, and applies settings that arrive
 * as colon-separated IPC text messages. Start subscribes to IPC and model-load events and waits
 * for the display system to load. It then records the spotlight range, spot angle and probe size
 * as baselines, which LateUpdate multiplies by the current scale every frame. When no occlusion
 * system is registered, the WELRONOR side sends its hologram camera settings so that the 2D side
 * can build a matching DynamicBox. OnDestroy removes both event subscriptions.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.Rendering;


using UnityEngine.Rendering.PostProcessing;


using MireVio;
using MireVio.ModelViewer;
using MireVio.DualMonitorApplication;



public class MV_Environment : MonoBehaviour
{

    /// <summary>
    /// LateUpdate copies this pivot's position and rotation onto the rig every frame, so it must be
    /// assigned.
    /// </summary>
    [SerializeField] private Transform cameraPivot;
    [SerializeField] private Transform camera2D;
    [SerializeField] private HologramCamera hologramCamera;
    /// <summary>
    /// Divisor for the rig scale in LateUpdate. For example, a camera size of 10 with a
    /// startingSize of 1 gives a scale of 10.
    /// </summary>
    [SerializeField] private float startingSize = 1f;
    [SerializeField] private Light spotLight;
    [SerializeField] private MV_OrbitSync orbitSync;
    [SerializeField] private GameObject simpleBackground;
    [SerializeField] private GameObject curvedBackground;
    [SerializeField] private GameObject boxBackground;
    [SerializeField] private Material hdriSkyboxMaterial;
    [SerializeField] private DynamicBox dynamicBox;
    /// <summary>
    /// The WELRONOR side fills these three values from its hologram camera, and the 2D side fills
    /// them from a received "HGCameraSettings:" message.
    /// </summary>
    [SerializeField] private float hgCameraSize;
    [SerializeField] private float hgCameraAspect;
    [SerializeField] private float hgFocalPlane;
    /// <summary>
    /// These apply in full at a 16:9 aspect and shrink linearly to zero at 9:16 (see
    /// SetSpotlightFromAspect).
    /// </summary>
    [SerializeField] private float landscapeSpotLightWidenAmount = 7;
    [SerializeField] private float landscapeSpotlightXPosShift = -11.5f;

    /// <summary>
    /// On the WELRONOR side, Start replaces both inspector values with the first volume found in
    /// the scene and that volume's profile.
    /// </summary>
    [SerializeField] PostProcessVolume ppv;
    [SerializeField] PostProcessProfile ppp;
    
    public DynamicBox DynamicBox
    {
        get { return dynamicBox;  }
    }
    
    IModelViewer modelViewer;
    DualMonitorApplicationBaseIPC dma;
    InterProcessCommunicator ipc;

    /// <summary>
    /// Runs as a coroutine so it can yield frames until the display system has finished loading.
    /// </summary>
    private IEnumerator Start()
    {
        dma = DualMonitorApplicationBaseIPC.GetInCurrentScene(gameObject.scene);
        ipc = dma == null ? null : dma.ipc;
        if (ipc != null)
        {
            dma.ipc.OnMessageReceived += ReceiveMessage;
        }


        modelViewer = ServiceLocator.Default.GetSystemInCurrentScene<IModelViewer>(gameObject.scene);
        modelViewer.onModelLoaded += OnModelLoaded;

        if (spotLight != null)
        {
            // These baselines are taken before any scaling, so that LateUpdate can multiply them
            // without compounding.
            spotLightInitialRange = spotLight.range;
            initialSpotAngle = spotLight.spotAngle;
            while (WELRONORDisplaySystem.IsLoading) { yield return null; }
            SetSpotlightFromAspect();
        }

        // Searches this object and its children and uses the first probe found.
        reflectionProbe = GetComponentInChildren<ReflectionProbe>();
        if (reflectionProbe != null){
            initialReflectionProbeSize = reflectionProbe.size;

        }
        else{
            Debug.LogWarning("No reflection probe was found.");
        }

        IOcclusion2D3DSystem ovm = ServiceLocator.Default.GetSystem<IOcclusion2D3DSystem>(true);
        // The settings are broadcast only when no occlusion system is registered, matching the
        // condition the 2D side checks before it builds the box.
        if (ovm == null && hologramCamera != null && dma.IsWELRONOR){
            while (WELRONORDisplaySystem.IsLoading){ 
                yield return null; 
            }

            hgCameraSize = hologramCamera.CameraProperties.Size;
            hgCameraAspect = hologramCamera.Calibration.ScreenAspect;
            hgFocalPlane = hologramCamera.CameraProperties.FocalPlane;
            // Produces, for example, "HGCameraSettings:10:0.75:0". ReceiveMessage reads the size,
            // aspect and focal plane back from indices 1, 2 and 3 in this order.
            string settings = string.Format("HGCameraSettings:{0}:{1}:{2}", hgCameraSize, hgCameraAspect, hgFocalPlane);
            ipc.SendData(settings);
         

        }

        if (dma.IsWELRONOR){
            ppv = FindObjectOfType<PostProcessVolume>();
            if (ppv == null){
                    Debug.LogWarning("Post Processing Volume not found!");

            }else if (ppv != null){
                ppp = ppv.profile;
                if (ppp == null){
                    Debug.LogWarning("There is no profile set up on the post process volume!");
                }
            }
            

        }

    }

    void OnDestroy()
    {
        if (ipc != null)
        {
            ipc.OnMessageReceived -= ReceiveMessage;
        }
        if (modelViewer != null)
        {
            modelViewer.onModelLoaded -= OnModelLoaded;
        }
    }

    void LateUpdate()
    {
        // Both sides end up with the same scale, because orbitSync.size on the 2D side is the
        // hologram camera size relayed by MV_OrbitSync. For example, a size of 5 with a
        // startingSize of 1 gives a scale of 5 and five times the initial spotlight range.
        transform.position = cameraPivot.position;
        transform.rotation = cameraPivot.rotation;
        transform.localScale = Vector3.one * (dma.IsWELRONOR ? hologramCamera.CameraProperties.Size : orbitSync.size) / startingSize;
        if (spotLight != null)
            spotLight.range = spotLightInitialRange * transform.localScale.x;

        if (reflectionProbe != null)
            reflectionProbe.size = initialReflectionProbeSize * transform.localScale.x;
    }

    void ReceiveMessage(string message)
    {

        // Each prefix is checked separately. The length test needs exactly one colon, so
        // "SetLightIntensity:2.5" applies 2.5, while a value with an extra colon is ignored.
        if (message.StartsWith("SetLightIntensity:"))
        {
            string[] parts = message.Split(':');
            if (parts.Length == 2 && float.TryParse(parts[1], out float intensity))
            {
                SetLightIntensity(intensity);
            }
        }


        if (message.StartsWith("BackgroundValue:"))
        {
            string[] parts = message.Split(':');
            if (parts.Length == 2 && int.TryParse(parts[1], out int value))
            {
                BackgroundHandler(value);
            }

        }




        // The box is built only on the 2D side, and only when no occlusion system is registered.
        IOcclusion2D3DSystem ovm = ServiceLocator.Default.GetSystem<IOcclusion2D3DSystem>(true);
        if (ovm == null && message.StartsWith("HGCameraSettings:") && dma.Is2D)
        {
            string[] parts = message.Split(':');
            hgCameraSize = float.Parse(parts[1]);
            hgCameraAspect = float.Parse(parts[2]);
            hgFocalPlane = float.Parse(parts[3]);

            dynamicBox.CreateBox(hgCameraSize, hgCameraAspect);

        }

        // Format is "BackgroundDepthValue:<kind>:<value>". For example,
        // "BackgroundDepthValue:Curved:1.5" sets the curved background's y scale to 1.5. Unknown
        // kinds are ignored, and the box case does nothing until a box exists.
        if (message.StartsWith("BackgroundDepthValue:") && dma.IsWELRONOR){
            string[] parts = message.Split(':');
            if (parts.Length == 3){
                float value = float.Parse(parts[2]);
                switch (parts[1])
                {
                    case "Box":
                        if (dynamicBox.IsBoxCreated) { dynamicBox.ChangeBackWallZ(value); }
                        break;

                    case "Curved":
                        ChangeCurvedBackgroundDepth(value);
                        break;

                    case "Simple":
                        ChangeSimpleBackgroundDepth(value);
                        break;
                }
            }
        }

        // This message must match exactly, with no payload.
        if (message == "ResetModelAndCameraPosition")
        {
            ResetModelAndCameraPosition();
        }

        if (message.StartsWith("SetDOFIntensity:") && dma.IsWELRONOR)
        {
            string[] parts = message.Split(':');
            float intensity = float.Parse(parts[1]);
            SetDepthOfFieldIntensity(intensity);
        }
    }

    /// <summary>
    /// Every loaded model starts from the default camera pose and size.
    /// </summary>
    void OnModelLoaded(ModelLoadResults model)
    {
        ResetModelAndCameraPosition();
    }


    void SetSpotlightFromAspect()
    {
        // Returns at once while loading; Start waits for the display system to load before it calls
        // this once.
        while (WELRONORDisplaySystem.IsLoading) { return; }
        if (spotLight != null)
        {

            // The WELRONOR side takes the aspect from the hologram calibration, and the 2D side
            // takes it from its own camera.
            float aspect = dma.IsWELRONOR ? HologramCamera.Instance.Calibration.ScreenAspect : camera2D.GetComponent<Camera>().aspect;
            float minAspect = 0.5625f; // 9:16 / portrait
            float maxAspect = 1.7778f; // 16:9 / landscape

            // Worked example: an aspect of 1.0 gives a factor of (1.0 − 0.5625) / (1.7778 −
            // 0.5625) ≈ 0.36. That widens the spot by about 2.52 degrees and shifts it by about
            // −4.14 on x. Any aspect at or below 0.5625 gives zero.
            aspect = Mathf.Clamp(aspect, minAspect, maxAspect);

            // We don't want the effect to change on portrait aspects
            float spotlightSpotWidenAmount = landscapeSpotLightWidenAmount * (aspect - minAspect) / (maxAspect - minAspect);
            float spotlightXPosShift = landscapeSpotlightXPosShift * (aspect - minAspect) / (maxAspect - minAspect);

            spotLight.spotAngle = initialSpotAngle + spotlightSpotWidenAmount;
            // The shift is added to the light's current world position, so it is relative to where
            // the light was placed in the scene.
            spotLight.transform.position += new Vector3(spotlightXPosShift, 0, 0);
        }
    }

    /// <summary>
    /// Baselines recorded in Start and scaled by LateUpdate.
    /// </summary>
    private float spotLightInitialRange;
    private float initialSpotAngle;
    private ReflectionProbe reflectionProbe;
    private Vector3 initialReflectionProbeSize;
    public void SetLightIntensity(float intensity)
    {
        if (spotLight != null)
            spotLight.intensity = intensity;
    }

    /// <summary>
    /// Also turns off the HDRI skybox, so the screen is left with no background at all.
    /// </summary>
    public void DisableAllBackgrounds(){
        if (curvedBackground.activeSelf) {curvedBackground.SetActive(false);}
        if (simpleBackground.activeSelf) {simpleBackground.SetActive(false);}
        if (boxBackground.activeSelf) {boxBackground.SetActive(false);}
        ToggleHDRI(false);

    }

    /// <summary>
    /// Acts only when the requested state differs from the current skybox. Each time, it switches
    /// the clear flags of whichever camera renders this side. The environment lighting is refreshed
    /// on every call.
    /// </summary>
    public void ToggleHDRI(bool value){
        if (value == true && RenderSettings.skybox != hdriSkyboxMaterial)
        {
            if(dma.IsWELRONOR){hologramCamera.CameraProperties.ClearFlags = CameraClearFlags.Skybox;}
            else{camera2D.gameObject.GetComponent<Camera>().clearFlags = CameraClearFlags.Skybox;}
            RenderSettings.skybox = hdriSkyboxMaterial;
            
        }
        else if (value == false && RenderSettings.skybox == hdriSkyboxMaterial){
            if(dma.IsWELRONOR){hologramCamera.CameraProperties.ClearFlags = CameraClearFlags.SolidColor;}
            else{camera2D.gameObject.GetComponent<Camera>().clearFlags = CameraClearFlags.SolidColor;}
            RenderSettings.skybox = null;
        }
        DynamicGI.UpdateEnvironment();
    }
    
    /// <summary>
    /// BackgroundValue messages pass their integer straight into this method.
    /// </summary>
    public void BackgroundHandler(int index){

        // Clears every background first so at most one is active. Index 4 shows the HDRI skybox;
        // index 3 and any unknown index leave none active.
        DisableAllBackgrounds();
        switch (index)
        {
            case 0:
                boxBackground.SetActive(true);
                break;

            case 1:
                curvedBackground.SetActive(true);
                break;
            
            case 2:
                simpleBackground.SetActive(true);
                break;

            case 3:
                break;

            case 4:
                ToggleHDRI(true);
                break;


        }
        
    }


    public void ChangeCurvedBackgroundDepth(float value)
    {
        // Depth for the curved background is its local y scale; x and z keep their current values.
        curvedBackground.transform.localScale = new Vector3(curvedBackground.transform.localScale.x, value, curvedBackground.transform.localScale.z);
    }

    public void ChangeSimpleBackgroundDepth(float value)
    {
        // Setting the depth also resets the local x and y of the simple background to 0.
        simpleBackground.transform.localPosition = new Vector3(0, 0, value);
    }


    /// <summary>
    /// Puts the hologram camera at the origin with no rotation and a size of 10. Does nothing when
    /// no hologram camera is assigned.
    /// </summary>
    public void ResetModelAndCameraPosition()
    {
        
        if (hologramCamera != null)
        {
            hologramCamera.gameObject.transform.position = Vector3.zero;
            hologramCamera.gameObject.transform.rotation = Quaternion.identity;
            hologramCamera.CameraProperties.Size = 10;

        }
    }


    /// <summary>
    /// Needs both the volume and its profile. Does nothing if the profile has no DepthOfField
    /// override.
    /// </summary>
    public void SetDepthOfFieldIntensity(float intensity)
    {
        if (ppv != null && ppp != null){
            if (ppp.TryGetSettings(out DepthOfField dof))
            {
                dof.intensity.value = intensity;
                
            }
            
        }
    }
}
