using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Crosstales.FB;
using UnityEngine;
using UnityEngine.Serialization;
using Debug = UnityEngine.Debug;
using MireVio;
using MireVio.DualMonitorApplication;
using MireVio.ModelViewer;
using TriLibCore;
using UnityEngine.Rendering.PostProcessing;
using System.Threading.Tasks;
using CADImporter_V2;
using UnityEngine.Assertions;
using WebSocketSharp;


/// <summary>
/// Loads model files, keeps them as children of modelHolder, and mirrors loading, animation,
/// active-model and post-processing changes to the other window over IPC.
/// </summary>
public class MV_LoadModel : MonoBehaviour, IModelViewer, ISystem
{
    /// <summary>
    /// Wire envelope for every IPC message: type holds the payload's class name and data holds the
    /// payload as its own JSON string.
    /// </summary>
    [Serializable]
    public class MessageObject
    {
        public string type;
        public string data;

        /// <summary>
        /// T must match the payload's type; JsonUtility leaves fields missing from data at their
        /// defaults rather than failing.
        /// </summary>
        public T GetData<T>() where T : MessageData
        {
            return JsonUtility.FromJson<T>(data);
        }
    }


    [Serializable]
    public class MessageData
    {
        /// <summary>
        /// Serializes twice, first the payload and then the envelope around it, so the receiver can
        /// read type before picking T.
        /// </summary>
        public string SerializeWrapped()
        {
            return JsonUtility.ToJson(new MessageObject() { type = this.GetType().Name, data = JsonUtility.ToJson(this) });
        }
    }

    /// <summary>
    /// The type name doubles as the switch key in MessageReceived, so renaming this class breaks
    /// the protocol.
    /// </summary>
    public class MessageModelLoading : MessageData
    {
        public string filePath;
    }

    public class MessagePlayAnimation : MessageData
    {
        public string animName;
    }

    /// <summary>
    /// Set's the model's postprocessing to active. Currently skybox, depth of field, and ambient occlusion options are active for Postprocessing.
    /// </summary>
    public class MessageSetPostProcessingActive : MessageData
    {
        public bool active;
    }

    public class MessageSetModelActive : MessageData
    {
        public int modelIndex;
    }

    [SerializeField]
    internal UIController uiController;

    [SerializeField]
    bool testNoIPC;

    [SerializeField]
    internal MireVio.ModelViewer.NetworkCursor3D cursor3D;

    [SerializeField]
    internal PostProcessLayer postProcessLayer;

    /// <summary>The Transform parent that contains all loaded models.</summary>
    /// <remarks>Each Transform child corresponds to a loaded model asset.</remarks>
    [Tooltip("The Transform parent that contains all loaded models.")]
    [FormerlySerializedAs("modelHolder")]
    [SerializeField]
    internal Transform modelHolder;

    /// <summary>
    /// The 0-based index of the currently-active model. This corresponds to
    /// the children of the <see cref="modelHolder"/> Transform.
    /// </summary>
    [Tooltip("The 0-based index of the currently-active model. This corresponds to the children of the modelHolder Transform.")]
    [FormerlySerializedAs("currentModel")]
    [SerializeField]
    internal int activeIndex = 0;
    [SerializeField] internal string testLoadModelPath = null;
    public MV_Environment environment;

    /// <summary>
    /// The total number of model assets that this instance of ModelViewer has imported.
    /// </summary>
    public int ImportedModelCount => modelHolder.childCount;

    public GameObject GetImportedModel(int index) => modelHolder.GetChild(index).gameObject;

    /// <summary>
    /// Returns the 0-based index of the currently-active imported model, meaning
    /// the model that is currently visible in the scene. This should be equivalent to
    /// modelHolder's active child Transform.
    /// </summary>
    /// <para>
    /// Will return <c>-1</c> if no models have been imported or if the active 
    /// model has been destroyed.
    /// </para>
    public int ActiveModelIndex => activeIndex;

    /// <summary>
    /// Retrieves the currently-active imported model GameObject.
    /// This property is useful for implemented an <see cref="ModelViewer.IModelAssetLoader"/> system,
    /// which will be returning the GameObject of your imported model.
    /// </summary>
    public GameObject ActiveModel
    {
        get
        {
            if (this.activeIndex < 0 ||
                this.activeIndex >= this.modelHolder.childCount)
                return null;

            var activeTransform = this.modelHolder.GetChild(activeIndex);
            if (activeTransform == null)
                return null;

            return activeTransform.gameObject;
        }
    }

    public MV_AnimationManager ActiveAnimations => ActiveModel ? ActiveModel.GetComponent<MV_AnimationManager>() : null;

    /// <summary>
    /// Registers a <see cref="IModelChangeListener"/> to the property changed channel.
    /// This will store a reference to the listener object, preventing it from being
    /// garbage collected, so you must unregister the listener to prevent memory leaks.
    /// </summary>
    /// <returns>
    /// True when the listener has been successfully registered, or false if not.
    /// </returns>
    public bool RegisterPropertyChangeListener(IModelChangeListener listener)
    {
        if (this.propertyChangeListeners.Contains(listener))
            return false;

        this.propertyChangeListeners.Add(listener);
        // Sorted by ModelPropertyChangeOrder descending, so listeners with higher values are
        // notified first.
        this.propertyChangeListeners.Sort((left, right) => right.ModelPropertyChangeOrder - left.ModelPropertyChangeOrder);

        return true;
    }

    /// <summary>
    /// Unregisters a property change listener.
    /// </summary>
    /// <returns>
    /// True when the listener has been successfully unregistered, or false if not.
    /// </returns>
    /// <remarks>
    /// You should call this eventually to prevent memory leaks.
    /// </remarks>
    public bool UnregisterPropertyChangeListener(IModelChangeListener listener) => this.propertyChangeListeners.Remove(listener);

    /// <summary>
    /// Notifies all listeners registered to the property change channel that the active model has changed.
    /// This is useful if you manually change properties on the active model.
    /// </summary>
    public void InvokePropertyChanged()
    {
        foreach (var listener in this.propertyChangeListeners)
        {
            listener.OnModelPropertiesChanged(this.ActiveModel);
        }
    }

    /// <summary>
    /// Raised after a model has been imported and initialized. This is the final event to be fired.
    /// 
    /// Further, consider using the <see cref="RegisterPropertyChangeListener(IModelChangeListener)"/> to get
    /// timely notifications of property changes in the ModelViewer.
    /// </summary>
    public event ModelLoadStartCallback onModelLoadStarted;
    public event ModelLoadStartCallback onModelLoadFailed;
    public event ModelLoadCallback onModelLoaded;
    public event Action onActiveModelChanged;

    List<IModelChangeListener> propertyChangeListeners = new List<IModelChangeListener>();

    DualMonitorApplicationBaseIPC dma;
    InterProcessCommunicator ipc;
    MV_ModelPosition modelPositionScript;

    /// <summary>
    /// Both windows run this; IsWELRONOR tells apart the holographic instance from the desktop one.
    /// </summary>
    void Start()
    {
        dma = DualMonitorApplicationBaseIPC.GetInCurrentScene(this.gameObject.scene);
        ipc = dma.ipc;
        ipc.OnMessageReceived += MessageReceived;

        // The test path loads with reporting on, so it is also sent to the other window.
        if (Application.isEditor || testNoIPC) {

            if (!String.IsNullOrWhiteSpace(testLoadModelPath)) {
                LoadModel(testLoadModelPath);
            }
        }

        if (dma.IsWELRONOR)
        {
            // Tells the other window that this window has finished starting.
            ipc.SendData("WELRONORWindowLoaded");
            modelPositionScript = FindObjectOfType<MV_ModelPosition>();
        }
        else
        {
            // Only the non-WELRONOR window gets a fixed 1200x800 windowed resolution.
            Screen.SetResolution(1200, 800, false);
        }
        
        Application.targetFrameRate = 60;
    }

    void OnDestroy()
    {
        ipc.OnMessageReceived -= MessageReceived;
    }

    /// <summary>
    /// Malformed JSON or an unknown type is dropped silently; nothing is sent back.
    /// </summary>
    void MessageReceived(string message)
    {
        MessageObject messageObject = null;
        try {
            messageObject = JsonUtility.FromJson<MessageObject>(message);
        } catch {

        }
        if (messageObject == null)
            return;

        switch (messageObject.type)
        {
            case "MessageModelLoading":
                var dataLoadModelPath = messageObject.GetData<MessageModelLoading>();
                Debug.Log($"got message to load model at path: \n{dataLoadModelPath.filePath}");
                // reportOverIPC is false here so a received load is not echoed back, which would
                // loop between the windows.
                LoadModel(dataLoadModelPath.filePath, false);
                break;
            case "MessagePlayAnimation":
                var dataPlayAnimation = messageObject.GetData<MessagePlayAnimation>();
                // skipIPC is true for the same reason; without an active model with an animation
                // manager there is nothing to play.
                ActiveAnimations?.PlayAnimation(dataPlayAnimation.animName, true);
                break;
            case "MessageSetPostProcessingActive":
                if (this.postProcessLayer != null)
                {
                    var dataSetPostProcessingActive = messageObject.GetData<MessageSetPostProcessingActive>();
                    this.postProcessLayer.enabled = dataSetPostProcessingActive.active;
                }
                break;
            case "MessageSetModelActive":
                var dataSetModelActive = messageObject.GetData<MessageSetModelActive>();
                // SetModelActive only sends when this window is not WELRONOR.
                this.SetModelActive(dataSetModelActive.modelIndex);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Sets the active/inactive state for MireVio.Apps.GlassShop's post processing effects. Currently skybox, depth of field, and ambient occlusion options are active for Postprocessing.
    /// </summary>
    /// <param name="active">Whether to set GlassShop's post processing to active or inactive.</param>
    public void SetPostProcessingActive(bool active)
    {
        // Only sends the setting; this instance's own postProcessLayer is changed when the message
        // arrives in the other window.
        MessageSetPostProcessingActive message = new MessageSetPostProcessingActive() { active = active };
        this.ipc.SendData(message.SerializeWrapped());
    }

    /// <summary>
    /// Cleans up a file path that was copied from windows explorer
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    static string CleanWindowsCopiedPath(string path) => path?.Replace("\"", "").Replace("\\", "/");

    /// <summary>
    /// Loads a model given a file path and displays it onscreen.
    /// </summary>
    /// <param name="filePath">The file path of the model file to be loaded. If left null, a file browser will open for you.</param>
    public async Task LoadModel(string filePath, bool reportOverIPC = true)
    {
        filePath = CleanWindowsCopiedPath(filePath);

        var fileLoaders = ServiceLocator.Default.GetSystems<IModelAssetLoader>();
        var fileExtensions = fileLoaders.GetAllFileSupportedExtensions();

        // An empty path opens a blocking file dialog; cancelling it returns an empty path, which
        // ends the load below without logging an error.
        if (filePath.IsNullOrEmpty())
        {
            // open the file selection dialog
            FileBrowser.Instance.AllowSyncCalls = true;
            var filter = fileExtensions.GetOSFileFilter();
            filePath = FileBrowser.Instance.OpenSingleFile(
                "Select a 3D Model", "", "", new ExtensionFilter[] { filter });
        }

        if (!File.Exists(filePath))
        {
            // load failed
            if (!String.IsNullOrEmpty(filePath))
            {
                Debug.LogError($"tried to load model at path that doesn't exist: \n{filePath}");
            }

            return;
        }

        var fileExtension = Path.GetExtension(filePath);
        // The first loader that supports the extension wins; if none does, fileLoader is null and
        // the load fails inside the try.
        var fileLoader = fileLoaders.FirstOrDefault(
                loader => loader.SupportsFileExtension(fileExtension));

        var attempt = new ModelLoadAttempt() { filePath = filePath };
        try {
            
            onModelLoadStarted?.Invoke(attempt);

            var context = new ModelLoadContext()
            {
                filePath = filePath,
                reportOverIPC = reportOverIPC,
                godClass = this,
            };

            // The other window is told to load before this one imports, so both import at the same
            // time.
            if (reportOverIPC)
            {
                Debug.Log("LoadModel (" + dma.display.ToString() + ") sending IPC message to load model at " + filePath);
                var message = new MessageModelLoading();
                message.filePath = filePath;
                ipc.SendData(message.SerializeWrapped());
            }

            // import the actual GameObject
            var results = await fileLoader.LoadModel(filePath, context);

            // fill in missing values based on gathered results
            {
                results.filePath = filePath;
                if (results.animationNames == null)
                    results.animationNames = new string[0];
                if (results.gameObject == null)
                    throw new Exception("Model could not be loaded. Internal system did not return a GameObject.");
                
                if (results.gameObject != null) {
                    results.gameObject.AddComponent<MV_ModelInfo>();
                }

                if (results.gameObject != null)
                {
                    results.gameObject.GetComponent<MV_ModelInfo>().fileExtension = fileExtension;
                }
            }

            bool use2DOcclusionSystem = ServiceLocator.Default.GetSystem<IOcclusion2D3DSystem>(true) != null;
            // Renderers are hidden on the non-WELRONOR window, unless it is 2D and no occlusion system
            // is found.
            if (!dma.IsWELRONOR && !(dma.Is2D && !use2DOcclusionSystem))
            {
                var renderers = results.gameObject.GetComponentsInChildren<Renderer>();
                foreach (var r in renderers)
                {
                    r.enabled = false;
                }
            }

            // The WELRONOR view of the old model is saved before OnModelLoaded moves activeIndex to the
            // new one.
            if (dma.IsWELRONOR)
            {
                modelPositionScript.SavePositionRotationZoom(activeIndex);
            }

            // place the GameObject in the scene
            this.OnModelLoaded(results);

            var sceneSetupSystem = ServiceLocator.Default.GetSystem<ISceneSetupSystem>(optional: true);
            if (sceneSetupSystem != null)
            {
                sceneSetupSystem.SetupModelInScene(results.gameObject, results.animationNames, context);
            }

            Debug.Log($"Model fully loaded on {(DualMonitorApplicationBaseIPC.GetInCurrentScene(this.gameObject.scene)).display.ToString()}.");
            onModelLoaded?.Invoke(results);

            // Runs after onModelLoaded listeners, so they see the model before it is moved.
            CenterModelAtWorldOrigin();
        }
        catch (Exception ex)
        {
            Debug.LogError(
                $"An error occurred while loading your Model:\n\n" +
                $"{ex.GetType().Name}: {ex.Message}\n" +
                $"{ex.StackTrace}\n\n"
            );
            attempt.exception = ex;
            this.onModelLoadFailed?.Invoke(attempt);
        }
    }

    /// <summary>
    /// Hides the previous active child and makes the new one, appended last, the active model.
    /// </summary>
    void OnModelLoaded(ModelLoadResults model)
    {
        // Assumes activeIndex points to an existing child whenever there are any children.
        if (modelHolder.childCount > 0)
            modelHolder.GetChild(activeIndex).gameObject.SetActive(false);

        // worldPositionStays is false, so the model keeps its local transform under modelHolder.
        model.gameObject.transform.SetParent(modelHolder, false);

        this.activeIndex = modelHolder.childCount - 1;
    }

    /// <summary>
    /// Order matters: save the WELRONOR pose under the old index, switch, reset the environment, then
    /// restore the pose saved for the new index.
    /// </summary>
    public void SetModelActive(int modelIndex)
    {
        if (dma.IsWELRONOR)
        {
            modelPositionScript.SavePositionRotationZoom(activeIndex);
        }

        // disable all and enable the active one
        this.activeIndex = modelIndex;
        for (int i = 0; i < ImportedModelCount; ++i)
        {
            if (i != modelIndex)
            {
                GetImportedModel(i).SetActive(false);
            }
        }
        // Throws if modelIndex is outside the child range, because ActiveModel is then null.
        ActiveModel.SetActive(true);

        // tell other instances to set this model active
        if (!dma.IsWELRONOR)
        {
            var message = new MessageSetModelActive();
            message.modelIndex = modelIndex;
            this.ipc.SendData(message.SerializeWrapped());
        }

        onActiveModelChanged?.Invoke();

        environment.ResetModelAndCameraPosition();

        if (dma.IsWELRONOR)
        {
            modelPositionScript.LoadPositionRotationZoom(activeIndex);
        }
    }

    /// <summary>
    /// Moves the model root so the centre of its renderer bounds is at the world origin, e.g. a
    /// centre of (2,1,0) shifts the root by (-2,-1,0).
    /// </summary>
    private void CenterModelAtWorldOrigin()
    {
        // get the model that was just loaded
        GameObject activeModel = ActiveModel;
        if (activeModel == null)
        {
            Debug.LogWarning("Cannot center model: no active model found");
            return;
        }

        // calculate the combined bounds of all renderers in the model
        Renderer[] allRenderers = activeModel.GetComponentsInChildren<Renderer>();
        // Disabled renderers still count; they still have bounds.
        if (allRenderers.Length == 0)
        {
            Debug.LogWarning("Cannot center model: no renderers found in model hierarchy");
            return;
        }

        // start with the first renderer's bounds
        Bounds combinedBounds = allRenderers[0].bounds;
        
        // expand bounds to include all other renderers
        for (int i = 1; i < allRenderers.Length; i++)
        {
            combinedBounds.Encapsulate(allRenderers[i].bounds);
        }

        // get or create MV_ModelInfo component to store center offset
        MV_ModelInfo modelInfo = activeModel.GetComponent<MV_ModelInfo>();
        if (modelInfo == null)
        {
            modelInfo = activeModel.AddComponent<MV_ModelInfo>();
        }

        // store the center offset in MV_ModelInfo
        modelInfo.modelBounds = combinedBounds;
        modelInfo.modelCenter = combinedBounds.center;

        // calculate the offset needed to move the center to world origin
        Vector3 offsetToCenter = -combinedBounds.center;
        
        // move the model root to center it at world origin
        activeModel.transform.position += offsetToCenter;
        
        // recalculate bounds after moving
        combinedBounds = new Bounds(Vector3.zero, combinedBounds.size);
        modelInfo.modelBounds = combinedBounds;
        modelInfo.modelCenter = combinedBounds.center;
    }
}
