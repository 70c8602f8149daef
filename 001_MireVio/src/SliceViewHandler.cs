/*
 * Drives three axis-aligned slice planes for the active model across two cooperating instances
 * that share one scene role object, dma, and its inter-process channel. On the 2D control side, UI
 * callbacks move, flip, show or hide the planes locally and send "Key:value" text messages. On the
 * other side, ReceiveMessage parses those messages and applies the same changes. When the model
 * loader reports a new or changed active model, the planes are refitted to the model's renderer
 * bounds and the clipping materials are updated. For .gltf and .glb models the slice controls are
 * made non-interactable.
 */
using System;
using MireVio;
using MireVio.DualMonitorApplication;
using MireVio.ModelViewer;
using UnityEngine;
using UnityEngine.UI;

public class SliceViewHandler : MonoBehaviour
{
    /// <summary>
    /// Although serialized, Start replaces this with dma's channel, or with null when no dma is
    /// found in the scene.
    /// </summary>
    [SerializeField] private InterProcessCommunicator ipc;
    
    /// <summary>
    /// Looked up in Start from this GameObject's scene. Nearly every method reads Is2D or
    /// IsWELRONOR from it, so those methods need Start to have run first.
    /// </summary>
    DualMonitorApplicationBaseIPC dma;
    
    [SerializeField] private MV_LoadModel mvl;
    
    [SerializeField] private Toggle enableXSliceView;
    [SerializeField] private Toggle enableYSliceView;
    [SerializeField] private Toggle enableZSliceView;
    
    [SerializeField] private Slider sliceViewSliderX;
    [SerializeField] private Slider sliceViewSliderY;
    [SerializeField] private Slider sliceViewSliderZ;
    
    [SerializeField] private Toggle flipXToggle;
    [SerializeField] private Toggle flipYToggle;
    [SerializeField] private Toggle flipZToggle;

    [SerializeField] private Toggle hideAllPlanesToggle;
    
    [SerializeField] private GameObject slicePlaneX; 
    [SerializeField] private GameObject slicePlaneY; 
    [SerializeField] private GameObject slicePlaneZ; 

    /// <summary>
    /// Combined world-space bounds of the current model, rebuilt by GetBounds. PositionPlanes and
    /// the three slide methods all read it to place the planes and to map slider values.
    /// </summary>
    [SerializeField] private Bounds currentModelBounds; 
    
    /// <summary>
    /// Parameterless form for the active model. It forwards through ModelLoadResults to the
    /// GameObject overload, which does the work.
    /// </summary>
    void ProperlyReset()
    {
        ProperlyReset(mvl.ActiveModel);
    }
    
    void ProperlyReset(ModelLoadResults model)
    {
        ProperlyReset(model.gameObject);
    }

    /// <summary>
    /// Runs for both the loaded and the changed-active-model events. Models whose extension
    /// contains neither "gltf" nor "glb" get their bounds recomputed, their planes refitted and
    /// each axis reset. Other models only get their materials updated, so their plane positions are
    /// left as they were.
    /// </summary>
    void ProperlyReset(GameObject model)
    {
        Debug.Log("=== BEFORE PROCESSING ===");
        MaterialDebugger.PrintAllMaterials(model);
        
        
        if (!model.gameObject.GetComponent<MV_ModelInfo>().fileExtension.Contains("gltf") 
            && !model.gameObject.GetComponent<MV_ModelInfo>().fileExtension.Contains("glb"))
        {
            UnityEngine.Debug.Log("why is this running man");
            // Recomputes currentModelBounds and repositions and rescales the planes. This happens
            // before the updaters run, so ResetThisAxis sees the planes already fitted to the new
            // model.
            GetBounds(model);
            
            // change the length of the slice planes to fit on the loaded model
            var clippingPlaneUpdaters = new[]
            {
                slicePlaneX.GetComponent<ClippingPlaneUpdater>(),
                slicePlaneY.GetComponent<ClippingPlaneUpdater>(),
                slicePlaneZ.GetComponent<ClippingPlaneUpdater>()
            };

            // Each plane's updater first points its clipping at this model's materials and then
            // resets its own axis. Skipping UpdateTargetMaterials would leave the clipping bound
            // to the previous model.
            foreach (var updater in clippingPlaneUpdaters)
            {
                // Update model material KeyWords/Properties accordingly and reset the planes
                updater.UpdateTargetMaterials(model);
                updater.ResetThisAxis();
            }

        }
        else if (model.gameObject.GetComponent<MV_ModelInfo>().fileExtension.Contains("gltf") 
                 || model.gameObject.GetComponent<MV_ModelInfo>().fileExtension.Contains("glb"))
        {
            // Update model material KeyWords/Properties accordingly
            var clippingPlaneUpdaters = new[]
            {
                slicePlaneX.GetComponent<ClippingPlaneUpdater>(),
                slicePlaneY.GetComponent<ClippingPlaneUpdater>(),
                slicePlaneZ.GetComponent<ClippingPlaneUpdater>()
            };

            // Here the materials are rebound to the new model, but ResetThisAxis is not called and
            // the bounds are not recomputed.
            foreach (var updater in clippingPlaneUpdaters)
            {
                updater.UpdateTargetMaterials(model);
            }
            
            
        }
        
        
        Debug.Log("=== AFTER PROCESSING ===");
        MaterialDebugger.PrintAllMaterials(model);
    }
    
    /// <summary>
    /// Parameterless form for the active model. It reaches the GameObject overload near the end of
    /// the class, which does the work.
    /// </summary>
    void DisableGLTFSlice() {
        DisableGLTFSlice(mvl.ActiveModel);
    }
    
    void DisableGLTFSlice(ModelLoadResults model)
    {
        
        DisableGLTFSlice(model.gameObject);
        
    }
    
    void Start()
    {
        // The 2D control screen and the 3D display each run this component. dma tells them apart
        // through Is2D and IsWELRONOR.
        dma = DualMonitorApplicationBaseIPC.GetInCurrentScene(this.gameObject.scene);
        // A missing dma also leaves ipc null. In that case no message handler is attached and this
        // instance sends and receives nothing.
        ipc = dma == null ? null : dma.ipc;
        

        if (ipc != null)
            dma.ipc.OnMessageReceived += ReceiveMessage;
        
        
        // Only the control side owns the UI, so only that side gets the toggles, sliders and
        // visibility reset here.
        if (dma != null && dma.Is2D) {
            InitializeUIElements();
        }
        
        
        // Both sides start with all three planes inactive. The display side shows a plane only
        // when a ToggleXPlane, ToggleYPlane or ToggleZPlane message arrives.
        InitializeSlicingPlane();

        //subscribe to events that indicate a new model has been loaded
        mvl.onModelLoaded += ProperlyReset; // In Start
        // Each event gets ProperlyReset and then DisableGLTFSlice. As multicast delegates, they
        // run in this order, so the materials are updated before the slice UI interactability is
        // decided.
        mvl.onModelLoaded += DisableGLTFSlice;
        mvl.onActiveModelChanged += ProperlyReset;
        mvl.onActiveModelChanged += DisableGLTFSlice;
    }

    /// <summary>
    /// Removes the four model-loader subscriptions added in Start. The null check covers a loader
    /// that was destroyed first.
    /// </summary>
    void OnDestroy()
    {
        if (mvl != null)
        {
            mvl.onModelLoaded -= ProperlyReset;
            mvl.onModelLoaded -= DisableGLTFSlice;
            mvl.onActiveModelChanged -= ProperlyReset;
            mvl.onActiveModelChanged -= DisableGLTFSlice;
        }
    }

    void InitializeSlicingPlane()
    {
        slicePlaneX.SetActive(false);
        slicePlaneY.SetActive(false);
        slicePlaneZ.SetActive(false);
    }

    /// <summary>
    /// Clears all toggles and sliders, then hides each axis's slider, flip toggle and plane. They
    /// stay hidden until that axis's enable toggle is switched on.
    /// </summary>
    void InitializeUIElements()
    {
        enableXSliceView.isOn = false;
        enableYSliceView.isOn = false;
        enableZSliceView.isOn = false;
        
        flipXToggle.isOn = false;
        flipYToggle.isOn = false;
        flipZToggle.isOn = false;
        
        sliceViewSliderX.value = 0;
        sliceViewSliderY.value = 0;
        sliceViewSliderZ.value = 0;

        sliceViewSliderX.gameObject.SetActive(false);
        flipXToggle.gameObject.SetActive(false);
        slicePlaneX.SetActive(false);

        sliceViewSliderY.gameObject.SetActive(false);
        flipYToggle.gameObject.SetActive(false);
        slicePlaneY.SetActive(false);

        sliceViewSliderZ.gameObject.SetActive(false);
        flipZToggle.gameObject.SetActive(false);
        slicePlaneZ.SetActive(false);
    }

    /// <summary>
    /// The state is read from enableXSliceView rather than from isOn, so the visible toggle
    /// decides. The slider and flip toggle follow it on both sides, but only the 2D side activates
    /// its plane and tells the display, for example with "ToggleXPlane:True".
    /// </summary>
    public void ToggleXSliceView(bool isOn)
    {
        bool newIsOn = enableXSliceView.isOn;
        
        sliceViewSliderX.gameObject.SetActive(newIsOn);
        flipXToggle.gameObject.SetActive(newIsOn);
        
        if (dma.Is2D)
        {
            slicePlaneX.SetActive(newIsOn);
            ipc.SendData($"ToggleXPlane:{newIsOn}");
        }
    }

    /// <summary>
    /// Same pattern as the X handler, applied to the Y toggle, slider, flip toggle and plane. The
    /// plane's active state follows the toggle, and the 2D side also sends "ToggleYPlane:True" or
    /// "ToggleYPlane:False".
    /// </summary>
    public void ToggleYSliceView(bool isOn)
    {
        bool newIsOn = enableYSliceView.isOn;
        
        sliceViewSliderY.gameObject.SetActive(newIsOn);
        flipYToggle.gameObject.SetActive(newIsOn);
        slicePlaneY.SetActive(newIsOn);
        
        if (dma.Is2D)
        {
            slicePlaneY.SetActive(newIsOn);
            ipc.SendData($"ToggleYPlane:{newIsOn}");
        }
    }

    /// <summary>
    /// Same pattern again for the Z axis. The 2D side sends "ToggleZPlane:" followed by the toggle
    /// state.
    /// </summary>
    public void ToggleZSliceView(bool isOn)
    {
        bool newIsOn = enableZSliceView.isOn;
        
        sliceViewSliderZ.gameObject.SetActive(newIsOn);
        flipZToggle.gameObject.SetActive(newIsOn);
        slicePlaneZ.SetActive(newIsOn);
        
        if (dma.Is2D)
        {
            slicePlaneZ.SetActive(newIsOn);
            ipc.SendData($"ToggleZPlane:{newIsOn}");
        }
    }

    /// <summary>
    /// Places each plane at its axis minimum, ready for sliding. For bounds with min (-2,0,-3) and
    /// center (0,1,0), X sits at (-2,1,0), Y at (0,0,0) and Z at (0,1,-3).
    /// </summary>
    void PositionPlanes()
    {
        slicePlaneX.transform.position = new Vector3(currentModelBounds.min.x, currentModelBounds.center.y, 0);
        slicePlaneY.transform.position = new Vector3(0, currentModelBounds.min.y, 0);
        slicePlaneZ.transform.position = new Vector3(0, currentModelBounds.center.y, currentModelBounds.min.z);

        // Get length of model diameter and increase slice plane length accordingly
        var planeLengthScaleRatio = 1f;
        // Each plane is sized to the two bounds extents it spans, with a ratio of 1 so it matches
        // them exactly. For a size of (4,2,6), X becomes 6 by 2, Y becomes 4 by 6 and Z becomes 4
        // by 2. The third scale component is taken from slicePlaneX.
        slicePlaneX.transform.localScale = new Vector3(currentModelBounds.size.z*planeLengthScaleRatio, currentModelBounds.size.y*planeLengthScaleRatio, slicePlaneX.transform.localScale.z);
        slicePlaneY.transform.localScale = new Vector3(currentModelBounds.size.x*planeLengthScaleRatio, currentModelBounds.size.z*planeLengthScaleRatio, slicePlaneX.transform.localScale.z);
        slicePlaneZ.transform.localScale = new Vector3(currentModelBounds.size.x*planeLengthScaleRatio, currentModelBounds.size.y*planeLengthScaleRatio, slicePlaneX.transform.localScale.z);
        
    }

    /// <summary>
    /// A null model is treated as having no renderers. The bounds then collapse to a zero-size box
    /// at the origin, and all planes are placed there.
    /// </summary>
    void GetBounds(GameObject model)
    {

        Renderer[] renderers = model == null ? new Renderer[]{} : model.GetComponentsInChildren<Renderer>();
        
        // get collective bounds of the collision box for the 3d model; a model without renderers
        // has empty bounds at the origin
        currentModelBounds = new Bounds(renderers.Length > 0 ? renderers[0].bounds.center : Vector3.zero, Vector3.zero);
        foreach (Renderer renderer in renderers)
        {
            currentModelBounds.Encapsulate(renderer.bounds);
        }

        // On the control side, the UI is reset so the sliders and flips refer to the new bounds.
        // Setting isOn and value through their properties raises the controls' onValueChanged
        // events, so any listeners run.
        if (dma.Is2D)
        {
            ResetSliceProperties();
        }
        
        PositionPlanes();
    }
    /// <summary>
    /// Same computation for the active model. Here the GameObject comes from mvl without a null
    /// check.
    /// </summary>
    void GetBounds()
    {

        Renderer[] renderers = mvl.ActiveModel.gameObject.GetComponentsInChildren<Renderer>();
        
        // get collective bounds of the collision box for the 3d model
        currentModelBounds = new Bounds(renderers.Length > 0 ? renderers[0].bounds.center : Vector3.zero, Vector3.zero);
        foreach (Renderer renderer in renderers)
        {
            currentModelBounds.Encapsulate(renderer.bounds);
        }

        if (dma.Is2D)
        {
            ResetSliceProperties();
        }
        
        PositionPlanes();
    }

    /// <summary>
    /// The 2D side reads flipXToggle, rotates its own plane and forwards the state. The display
    /// side uses the isFlipped argument it received. Flipped turns the plane to 270 degrees about
    /// Y, unflipped to 90.
    /// </summary>
    public void FlipXPlane(bool isFlipped)
    {
        // 90f, 270f = +x cross sections
        Vector3 flippedRotation = new Vector3(0, 270f, 0);
        Vector3 unflippedRotation = new Vector3(0, 90f, 0);

        if (dma.Is2D)
        {
            bool newIsFlipped = flipXToggle.isOn;
            
            if (newIsFlipped)
            {
                slicePlaneX.transform.rotation = Quaternion.Euler(flippedRotation);

            } else if (!newIsFlipped)
            {
                slicePlaneX.transform.rotation = Quaternion.Euler(unflippedRotation);
            }
        
            ipc.SendData($"FlipXPlane:{newIsFlipped}");
        }
        else if (dma.IsWELRONOR)
        {
            if (isFlipped)
            {
                slicePlaneX.transform.rotation = Quaternion.Euler(flippedRotation);

            } else if (!isFlipped)
            {
                slicePlaneX.transform.rotation = Quaternion.Euler(unflippedRotation);
            }
        }
        
        
    }

    /// <summary>
    /// Same two-role pattern for the Y plane. Flipped is +90 about X and unflipped is -90, a
    /// half-turn apart, so the other side of the plane faces up.
    /// </summary>
    public void FlipYPlane(bool isFlipped)
    {
        // angle "90" between planes, starting from the "original" position
        // 90f,0,0 = +y cross sections
        Vector3 flippedRotation = new Vector3(90f, 0, 0f);
        Vector3 unflippedRotation = new Vector3(-90f, 0f, 0f);
        
        if (dma.Is2D)
        {
            bool newIsFlipped = flipYToggle.isOn;
            
            if (newIsFlipped)
            {
                slicePlaneY.transform.rotation = Quaternion.Euler(flippedRotation);

            } else if (!newIsFlipped)
            {
                slicePlaneY.transform.rotation = Quaternion.Euler(unflippedRotation);
            }
        
            ipc.SendData($"FlipYPlane:{newIsFlipped}");
        }
        else if (dma.IsWELRONOR)
        {
            if (isFlipped)
            {
                slicePlaneY.transform.rotation = Quaternion.Euler(flippedRotation);

            } else if (!isFlipped)
            {
                slicePlaneY.transform.rotation = Quaternion.Euler(unflippedRotation);
            }
        }
    }

    /// <summary>
    /// For Z, flipped is the identity rotation and unflipped is 180 degrees about X. The display
    /// branch also sends a FlipZPlane message after rotating.
    /// </summary>
    public void FlipZPlane(bool isFlipped)
    {
        Vector3 flippedRotation = new Vector3(0f,0,0f);
        Vector3 unflippedRotation = new Vector3(180f, 0f, 0f);
        
        if (dma.Is2D)
        {
            bool newIsFlipped = flipZToggle.isOn;
            
            if (newIsFlipped)
            {
                slicePlaneZ.transform.rotation = Quaternion.Euler(flippedRotation);

            } else if (!newIsFlipped)
            {
                slicePlaneZ.transform.rotation = Quaternion.Euler(unflippedRotation);
            }
        
            ipc.SendData($"FlipZPlane:{newIsFlipped}");
        }
        else if (dma.IsWELRONOR)
        {
            if (isFlipped)
            {
                slicePlaneZ.transform.rotation = Quaternion.Euler(flippedRotation);

            } else if (!isFlipped)
            {
                slicePlaneZ.transform.rotation = Quaternion.Euler(unflippedRotation);
            }
            
            ipc.SendData($"FlipZPlane:{isFlipped}");
        }
        
        
    }

    /// <summary>
    /// Only the planes' Renderer components are switched, so the plane GameObjects stay active
    /// while they are invisible. The 2D side reads hideAllPlanesToggle, and the display side uses
    /// the isHidden argument.
    /// </summary>
    public void HideAllPlanes(bool isHidden)
    {
        if (dma.Is2D)
        {
            bool newIsHidden = hideAllPlanesToggle.isOn;
        
            slicePlaneX.GetComponent<Renderer>().enabled = !newIsHidden;
            slicePlaneY.GetComponent<Renderer>().enabled = !newIsHidden;
            slicePlaneZ.GetComponent<Renderer>().enabled = !newIsHidden;
        
            ipc.SendData($"HideSlicePlanes:{newIsHidden}");
        }
        else if (dma.IsWELRONOR)
        {
            slicePlaneX.GetComponent<Renderer>().enabled = !isHidden;
            slicePlaneY.GetComponent<Renderer>().enabled = !isHidden;
            slicePlaneZ.GetComponent<Renderer>().enabled = !isHidden;
        }
    }

    /// <summary>
    /// The 2D side ignores the argument and converts the slider position into a world x inside the
    /// model bounds. It moves its own plane there and sends that world value, which the display
    /// applies directly as x.
    /// </summary>
    public void XPlaneSlide(float value)
    {
        
        if (dma.Is2D)
        {
            // With a slider range of 0 to 1 at 0.25 and bounds x from -2 to 2, the mapping gives
            // -2 + 0.25 * 4 / 1 = -1.
            float cursorPosWithinBounds = MapValue(sliceViewSliderX.value, sliceViewSliderX.minValue, sliceViewSliderX.maxValue, 
                currentModelBounds.min.x, currentModelBounds.max.x);
            slicePlaneX.transform.position = new Vector3(cursorPosWithinBounds, slicePlaneX.transform.position.y,
                slicePlaneX.transform.position.z);
            ipc.SendData($"XPlanePos:{cursorPosWithinBounds}");
        }
        else if (dma.IsWELRONOR)
        {
            slicePlaneX.transform.position = new Vector3(value, slicePlaneX.transform.position.y, slicePlaneX.transform.position.z);
        }

    }

    /// <summary>
    /// Same conversion on the y axis. The result is sent as "YPlanePos:" followed by the world y.
    /// </summary>
    public void YPlaneSlide(float value)
    {


        if (dma.Is2D)
        {
            float cursorPosWithinBounds = MapValue(sliceViewSliderY.value, sliceViewSliderY.minValue, sliceViewSliderY.maxValue, 
                currentModelBounds.min.y, currentModelBounds.max.y);
            slicePlaneY.transform.position = new Vector3(slicePlaneY.transform.position.x, cursorPosWithinBounds,
                slicePlaneY.transform.position.z);
            ipc.SendData($"YPlanePos:{cursorPosWithinBounds}");
        }
        else if (dma.IsWELRONOR)
        {
            slicePlaneY.transform.position = new Vector3(slicePlaneY.transform.position.x, value, slicePlaneY.transform.position.z);
        }
    }
    public void ZPlaneSlide(float value)
    {

        if (dma.Is2D)
        {
            // Maps the Z slider into min.z to max.z. The message ends with an extra colon, but the
            // receiver still reads the number from the second split part.
            float cursorPosWithinBounds = MapValue(sliceViewSliderZ.value, sliceViewSliderZ.minValue, sliceViewSliderZ.maxValue, 
                currentModelBounds.min.z, currentModelBounds.max.z);
            slicePlaneZ.transform.position = new Vector3(slicePlaneZ.transform.position.x, slicePlaneZ.transform.position.y,
                cursorPosWithinBounds);
            ipc.SendData($"ZPlanePos:{cursorPosWithinBounds}:");
        }
        else if (dma.IsWELRONOR)
        {
            slicePlaneZ.transform.position = new Vector3(slicePlaneZ.transform.position.x, slicePlaneZ.transform.position.y, value);
        }
        
    }

    /// <summary>
    /// Puts every control back at its start state for a new model: axes off, sliders at 0, no
    /// flips, planes not hidden.
    /// </summary>
    private void ResetSliceProperties()
    {
        enableXSliceView.isOn = false;
        enableYSliceView.isOn = false;
        enableZSliceView.isOn = false;

        sliceViewSliderX.value = 0;
        sliceViewSliderY.value = 0;
        sliceViewSliderZ.value = 0;

        flipXToggle.isOn = false;
        flipYToggle.isOn = false;
        flipZToggle.isOn = false;

        hideAllPlanesToggle.isOn = false;
    }
    
    /// <summary>
    /// Clamps value to a1 through a2 and then maps it linearly onto b1 through b2. For example, 1.5
    /// in 0 to 1 clamps to 1 and returns b2. If a1 equals a2, the float division returns NaN.
    /// </summary>
    public float MapValue(float value, float a1, float a2, float b1, float b2)
    {
        if (value < a1)
        {
            value = a1;
        } else if (value > a2)
        {
            value = a2;
        }
            
        return b1 + (value - a1) * (b2 - b1) / (a2 - a1);
    }

    /// <summary>
    /// Each prefix check is independent, so a message is tested against all of them. The text after
    /// the first colon is parsed. For example, "FlipYPlane:True" splits into "FlipYPlane" and
    /// "True", and bool.Parse accepts the "True" text that the interpolated bool produces.
    /// </summary>
    public void ReceiveMessage(string message)
    {
        if (message.StartsWith("ToggleXPlane"))
        {
            var splitMessage = message.Split(":");
            
            if (dma.IsWELRONOR)
            {
                // Launcher Ui -> Viewer sets
                slicePlaneX.SetActive(bool.Parse(splitMessage[1]));
            }
        }
        
        if (message.StartsWith("ToggleYPlane"))
        {
            var splitMessage = message.Split(":");
            
            if (dma.IsWELRONOR)
            {
                // Launcher Ui -> Viewer sets
                slicePlaneY.SetActive(bool.Parse(splitMessage[1]));
            }
        }
        
        if (message.StartsWith("ToggleZPlane"))
        {
            var splitMessage = message.Split(":");
            
            if (dma.IsWELRONOR)
            {
                // Launcher Ui -> Viewer sets
                slicePlaneZ.SetActive(bool.Parse(splitMessage[1]));
            }
        }
        
        // The flip messages are forwarded only on the display side. FlipXPlane itself checks the
        // role again and uses the parsed value there.
        if (message.StartsWith("FlipXPlane"))
        {
            var splitMessage = message.Split(":");
            
            if (dma.IsWELRONOR)
            {
                FlipXPlane(bool.Parse(splitMessage[1]));
            }
        }
        
        if (message.StartsWith("FlipYPlane"))
        {
            var splitMessage = message.Split(":");
            
            if (dma.IsWELRONOR)
            {
                FlipYPlane(bool.Parse(splitMessage[1]));
            }
        }
        
        if (message.StartsWith("FlipZPlane"))
        {
            var splitMessage = message.Split(":");
            
            if (dma.IsWELRONOR)
            {
                FlipZPlane(bool.Parse(splitMessage[1]));
            }
        }
        
        // Position and hide messages are forwarded without a role check here. The called method
        // chooses its branch, and on the 2D side a received value is ignored in favor of the local
        // slider.
        if (message.StartsWith("XPlanePos"))
        {
            var splitMessage = message.Split(":");
            XPlaneSlide(float.Parse(splitMessage[1]));

        }
        
        if (message.StartsWith("YPlanePos"))
        {
            var splitMessage = message.Split(":");
            YPlaneSlide(float.Parse(splitMessage[1]));

        }
        
        if (message.StartsWith("ZPlanePos"))
        {
            var splitMessage = message.Split(":");
            ZPlaneSlide(float.Parse(splitMessage[1]));

        }
        
        if (message.StartsWith("HideSlicePlanes"))
        {
            var splitMessage = message.Split(":");
            HideAllPlanes(bool.Parse(splitMessage[1]));
            
        }
    }
    /// <summary>
    /// Runs only on the control side and matches the extension exactly: ".gltf" and ".glb" lock the
    /// slice controls, and any other extension unlocks them. After a glTF model, a later model with
    /// another extension makes them usable again.
    /// </summary>
    void DisableGLTFSlice(GameObject model)
    {
        if (dma.Is2D)
        {
            switch (model.gameObject.GetComponent<MV_ModelInfo>().fileExtension)
            {
                case ".gltf":
                    ToggleSliceUI(false);
                    break;
                case ".glb":
                    ToggleSliceUI(false);
                    break;
                default:
                    ToggleSliceUI(true);
                    break;
            }
        }
    }

    /// <summary>
    /// Sets interactable on all ten slice controls together, so none can be left usable while the
    /// others are locked.
    /// </summary>
    void ToggleSliceUI(bool value)
    {
        enableXSliceView.interactable = value;
        enableYSliceView.interactable = value;
        enableZSliceView.interactable = value;
        
        sliceViewSliderX.interactable = value;
        sliceViewSliderY.interactable = value;
        sliceViewSliderZ.interactable = value;

        flipXToggle.interactable = value;
        flipYToggle.interactable = value;
        flipZToggle.interactable = value;

        hideAllPlanesToggle.interactable = value;
    }
}
