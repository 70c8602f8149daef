/*
 * Drives the controller window's user interface for a two-window viewer and relays settings to the
 * display window. One UIController runs in each window: the display instance, where dma.IsWELRONOR
 * is true, mostly only reacts to reconnect requests, while the other instance builds the panels,
 * dropdowns and sliders. Model-loading events from the MV_LoadModel found in OnEnable drive the
 * loading overlay, the model list and the animation list. Lighting, background and depth-of-field
 * changes are applied locally and also sent over the inter-process channel as "Key:value" strings.
 * Display detection and the analytics opt-in prompt are tied to messages from the other window.
 */
using System;
using System.Collections.Generic;
using MireVio;
using MireVio.DualMonitorApplication;
using MireVio.ModelViewer;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIController : MonoBehaviour
{
    /// <summary>
    /// Selects which loading text ToggleLoadingPanel shows: the display-window text, the model
    /// text, or neither with the overlay hidden.
    /// </summary>
    public enum LoadStatus { LKGVIEW, MODEL, NONE };

    [Header("Loading")]
    [SerializeField] private GameObject loadingPanel;
    [SerializeField] private GameObject loadingWelronorText;
    [SerializeField] private GameObject loadingModelText;
    [SerializeField] private GameObject loadingSpinner;
    /// <summary>
    /// Degrees the spinner turns on each frame while the loading overlay is active.
    /// </summary>
    [SerializeField] private float rotationAmount;

    [Header("Error-Handling UI")]
    [SerializeField] private GameObject loadModelFailedScreen;
    [SerializeField] private TMP_Text loadModelFailedReasonText;
    [SerializeField] private GameObject unableToConnectPanel;

    [Header("Analytics")]
    [SerializeField] private AnalyticsManager analyticsManager;
    [SerializeField] private GameObject optOutPanel;

    [Header("Import(ed) UI")]
    [SerializeField] private Button importModelButton;
    [SerializeField] private GameObject modelEnvironmentPanel;
    [SerializeField] private TMP_Dropdown modelsDropdown;
    [SerializeField] private GameObject hierarchyPanel;
    [SerializeField] private GameObject animationPanel;
    [SerializeField] private TMP_Dropdown animationDropdown;
    [SerializeField] private GameObject sliceViewPanel;

    [Header("Scene / Lighting")]
    [SerializeField] private MV_Environment environment;

    [SerializeField] private TMP_Dropdown backgroundDropdown;
    [SerializeField] private Slider zBackgroundSlider;
    [SerializeField] private TMP_Text zSliderNumber;

    [SerializeField] private Slider lightIntensitySlider;
    [SerializeField] private TMP_Text lightIntensityNumber;

    [SerializeField] private Slider depthOfFieldSlider;
    [SerializeField] private TMP_Text depthOfFieldNumber;

    /// <summary>
    /// Lower and upper ends of the depth-of-field intensity that the slider's own range is mapped
    /// onto before it is sent.
    /// </summary>
    [SerializeField] private float dofMinValue;
    [SerializeField] private float dofMaxValue = 30;

    [Header("Build Version")]
    public TMP_Text buildVersionText;
    public RectTransform buildVersionRT;

    [Header("Unused")]
    [SerializeField] private Toggle setAsDefaultModelToggle;

    // local vars
    private DualMonitorApplicationBaseIPC dma;
    /// <summary>
    /// Channel to the other window; Start takes it from dma and may leave it null, so some senders
    /// check it first.
    /// </summary>
    private InterProcessCommunicator ipc;
    /// <summary>
    /// Cached once in OnEnable so the event handlers and the Inspector* methods can reach the
    /// loader directly.
    /// </summary>
    private MV_LoadModel mvl;
    private bool isCursorOverUI;

    private void Start() {
        // initialize our local variables
        var scene = gameObject.scene;
        dma = DualMonitorApplicationBaseIPC.GetInCurrentScene(scene);
        // ipc may be null here; only the subscription below and the slider senders check for that.
        ipc = dma.ipc;

        // register to receive messages from the WELRONOR window
        if (ipc != null) {
            ipc.OnMessageReceived += MessageReceived;
        }

        // Runs in both windows, so each one checks for the display and tells the other what it
        // found.
        CheckForWELRONORDisplay();

        if (!dma.IsWELRONOR) {
            // Cached so VersionTextHandler can move the label when the animation panel is shown or
            // hidden.
            buildVersionRT = buildVersionText.GetComponent<RectTransform>();
            // Set version text
            buildVersionText.text = "v" + Application.version;

            ToggleModelAndEnvironmentPanel(false);
            ToggleAnimationPanel(false);
            ToggleHierarchyPanel(false);
            ToggleSliceViewPanel(false);
            MatchLightingTextToSlider();
            MatchZDepthTextToSlider();
            MatchDepthOfFieldTextToSlider();
            // Applies the dropdown's starting background and sends it to the display window, so
            // both begin in agreement.
            BackgroundOnValueChanged();

            // Matched by the removal in OnDestroy.
            DualMonitorApplicationManager.OnError += OpenFailedScreen;
            ToggleImportButton(false);
            // The loading panel stays up until the other window reports "WELRONORWindowLoaded".
            ToggleLoadingPanel(LoadStatus.LKGVIEW);
        }


    }

    private void OnEnable() {
        // get a reference to our MV_LoadModel instance a single time (to avoid needing to do this on an event driven basis)
        mvl = ServiceLocator.Default.GetSystemInCurrentScene<MV_LoadModel>(gameObject.scene);
        // Without a loader none of the model events are heard, and the Inspector* methods will
        // fail on the null field.
        if (mvl != null) {
            mvl.onModelLoadStarted += OnModelLoadStarted;
            mvl.onModelLoadFailed += OnModelLoadFailed;
            mvl.onModelLoaded += OnModelLoaded;
            mvl.onActiveModelChanged += OnActiveModelChanged;
        } else {
            Debug.LogWarning("UIController was unable to find the MV_LoadModel.");
        }
    }

    private void OnDisable() {
        // Unsubscribes the same four handlers that OnEnable added to the cached loader.
        if (mvl != null) {
            mvl.onModelLoadStarted -= OnModelLoadStarted;
            mvl.onModelLoadFailed -= OnModelLoadFailed;
            mvl.onModelLoaded -= OnModelLoaded;
            mvl.onActiveModelChanged -= OnActiveModelChanged;
        }
    }

    private void OnDestroy() {
        // The manager's event is static, so it would otherwise keep calling a destroyed controller.
        DualMonitorApplicationManager.OnError -= OpenFailedScreen;
    }

    private void Update() {
        if (!dma.IsWELRONOR && loadingPanel.activeSelf) {
            // Turns the spinner by rotationAmount degrees in the negative z direction on each
            // frame, so its speed follows the frame rate.
            loadingSpinner.transform.Rotate(0, 0, -rotationAmount);
        }
    }

    private void OnModelLoadStarted(ModelLoadAttempt model) {
        if (!dma.IsWELRONOR) {
            ToggleLoadingPanel(LoadStatus.MODEL);
        }

        // Toggle import button
        if (importModelButton != null) {
            // Blocks a second import while this one is loading; the failed and loaded handlers
            // turn it back on.
            importModelButton.interactable = false;
        }
    }

    private void OnModelLoadFailed(ModelLoadAttempt model) {
        if (!dma.IsWELRONOR) {
            ToggleLoadingPanel(LoadStatus.MODEL);
            // OpenFailedScreen sets the overlay to NONE, so the net result is the overlay hidden
            // and the failure screen shown with the exception's message.
            OpenFailedScreen(model.exception);
        }

        // Toggle import button
        if (importModelButton != null) {
            importModelButton.interactable = true;
        }
    }

    private void OnModelLoaded(ModelLoadResults model) {
        if (!dma.IsWELRONOR) {
            ToggleLoadingPanel(LoadStatus.NONE);

            // Rebuilds the list from every imported model, in the loader's index order.
            modelsDropdown.ClearOptions();
            for (int i = 0; i < mvl.ImportedModelCount; i++) {
                modelsDropdown.options.Add(new TMP_Dropdown.OptionData(mvl.GetImportedModel(i).name));
            }
            // Selects the last entry without firing onValueChanged listeners; with three imported
            // models the value becomes 2.
            modelsDropdown.SetValueWithoutNotify(mvl.ImportedModelCount - 1);
            modelsDropdown.RefreshShownValue();
        }

        if (animationDropdown != null) { PopulateAnimationDropdown(model.gameObject); }

        // Toggle import button
        if (importModelButton != null) {
            importModelButton.interactable = true;
        }

        // The animation panel follows the model just loaded, while the other panels appear once at
        // least one model has been imported.
        ToggleAnimationPanel(model.animationNames.Length > 0);
        ToggleModelAndEnvironmentPanel(mvl.ImportedModelCount > 0);
        ToggleHierarchyPanel(mvl.ImportedModelCount > 0);
        ToggleSliceViewPanel(mvl.ImportedModelCount > 0);
    }

    private void OnActiveModelChanged() {
        // ActiveModel may be null, and then the animation panel is hidden and
        // PopulateAnimationDropdown returns at once.
        GameObject activeModel = mvl.ActiveModel;
        MV_AnimationManager animManager = null;
        if (activeModel != null) {
            animManager = activeModel.GetComponent<MV_AnimationManager>();
        }
        bool animated = animManager != null && animManager.HasAnimations;
        ToggleAnimationPanel(animated);

        if (animationDropdown != null) { PopulateAnimationDropdown(activeModel); }
    }

    public void PopulateAnimationDropdown(GameObject model) {
        MV_AnimationManager animManager = model != null ? model.GetComponent<MV_AnimationManager>() : null;
        // Without a model or an animation manager there is nothing to list; the caller hides the
        // animation panel.
        if (animManager == null) {
            return;
        }

        // Populate animation dropdown
        List<TMP_Dropdown.OptionData> animationOptions = new List<TMP_Dropdown.OptionData>();
        // Index 0 is always "None", so animation names begin at index 1 and dropdown indices are
        // one above animationNames indices.
        TMP_Dropdown.OptionData defaultOption = new TMP_Dropdown.OptionData("None");
        animationOptions.Add(defaultOption);
        if (animManager.animationNames.Length > 0) {
            foreach (var animName in animManager.animationNames) {
                animationOptions.Add(new TMP_Dropdown.OptionData(animName));
            }
        }
        animationDropdown.ClearOptions();
        animationDropdown.AddOptions(animationOptions);
        // Removes only the listeners added from code, so the value changes below reach the
        // Inspector-wired listeners alone.
        animationDropdown.onValueChanged.RemoveAllListeners();

        // Set dropdown to display active animation
        animationDropdown.SetValueWithoutNotify(1);
        if (animManager.animComponent != null && animManager.animComponent.isPlaying && animManager.animComponent.clip != null) {
            // Selects the option whose text matches the playing clip; with clips "Idle" and "Walk"
            // and "Walk" playing, the index is 2.
            animationDropdown.value = animationOptions.FindIndex(option => option.text == animManager.animComponent.clip.name);
        } else {
            animationDropdown.value = 0;
        }

        animationDropdown.gameObject.SetActive(true);
    }

    /// <summary>
    /// Used both for model-load failures and as the handler for the manager's static error event; a
    /// null error leaves the reason text empty.
    /// </summary>
    public void OpenFailedScreen(Exception error = null) {
        ToggleLoadingPanel(LoadStatus.NONE);
        loadModelFailedScreen.gameObject.SetActive(true);
        loadModelFailedReasonText.text = error != null ? error.Message : string.Empty;
    }

    private void MatchLightingTextToSlider() {
        lightIntensityNumber.text = lightIntensitySlider.value.ToString();
    }

    private void MatchDepthOfFieldTextToSlider() {
        float decimalScale = 100;
        // Truncates to two decimals by flooring the value times 100: 3.14159 becomes 314.159, then
        // 314, then 3.14, and -1.234 becomes -1.24.
        float dofValue = Mathf.Floor(depthOfFieldSlider.value * decimalScale) / decimalScale;
        depthOfFieldNumber.text = dofValue.ToString();
    }

    private void MatchZDepthTextToSlider() {
        zSliderNumber.text = zBackgroundSlider.value.ToString();
    }

    /// <summary>
    /// Converts the slider's 0–100 to an intensity from 0 to 5, so 50 gives 2.5, then sends it and
    /// applies it locally; the label is refreshed even without a channel.
    /// </summary>
    public void ChangeSpotlightIntensity() {
        if (ipc != null) {
            float lightIntensity = MapValue(lightIntensitySlider.value, 0, 100, 0, 5);
            string message = "SetLightIntensity:" + lightIntensity.ToString();
            ipc.SendData(message);
            if (environment != null) { environment.SetLightIntensity(lightIntensity); }
        }

        MatchLightingTextToSlider();
    }

    /// <summary>
    /// Linear remap from one range to another, for example 50 from 0–100 to -5–10 gives 50 * 15 /
    /// 100 - 5 = 2.5; values outside the source range are not clamped.
    /// </summary>
    float MapValue(float value, float fromMin, float fromMax, float toMin, float toMax) {
        return (value - fromMin) * (toMax - toMin) / (fromMax - fromMin) + toMin;
    }

    public void ToggleImportButton(bool value) {
        importModelButton.interactable = value;
    }

    public void ToggleModelAndEnvironmentPanel(bool value) {
        if (modelEnvironmentPanel != null) {
            modelEnvironmentPanel.SetActive(value);
        }
    }

    public void ToggleAnimationPanel(bool value) {
        if (animationPanel != null) {
            animationPanel.gameObject.SetActive(value);
        }

        // Only the controller window shows the version label, so only it repositions the label
        // around the animation panel.
        if (!dma.IsWELRONOR) {
            VersionTextHandler();
        }
    }

    public void ToggleSliceViewPanel(bool value) {
        if (sliceViewPanel != null) {
            sliceViewPanel.gameObject.SetActive(value);
        }
    }

    public void ToggleHierarchyPanel(bool value) {
        if (hierarchyPanel != null) {
            hierarchyPanel.SetActive(value);
        }
    }

    /// <summary>
    /// Handles the plain string messages sent by the other window; any other text is ignored.
    /// </summary>
    public void MessageReceived(string message) {
        switch (message) {
            // The display window is ready, so importing is allowed, the overlay is removed and the
            // analytics prompt may be shown.
            case "WELRONORWindowLoaded":
                ToggleImportButton(true);
                ToggleLoadingPanel(LoadStatus.NONE);
                OptOutWindowHandling();
                break;
            case "WELRONORDisplayFound":
                ToggleUnableToConnectPanel(false);
                break;
            case "WELRONORDisplayNotFound":
                ToggleUnableToConnectPanel(true);
                break;
            case "TryReloadCalibration":
                // Only the display instance reconnects; the controller instance sends this message
                // from TryReloadCalibrationButton.
                if (dma.IsWELRONOR) {
                    TryToConnectToWELRONORDisplay();
                }
                break;
        }
    }

    /// <summary>
    /// async void, so callers neither wait for the reconnect nor see its exceptions; the display
    /// check runs only after Reconnect completes.
    /// </summary>
    public async void TryToConnectToWELRONORDisplay() {
        await WELRONORDisplaySystem.Reconnect();
        CheckForWELRONORDisplay();
    }

    public async void CheckForWELRONORDisplay() {
        // Waits for calibrations still loading so the display count below is final.
        if (WELRONORDisplaySystem.IsLoading) {
            await WELRONORDisplaySystem.WaitForCalibrations();
        }

        // Notify user of WELRONOR Device connection
        if (WELRONORDisplaySystem.WELRONORDisplayCount > 0) {
            ipc.SendData("WELRONORDisplayFound");
            if (!dma.IsWELRONOR) {
                ToggleUnableToConnectPanel(false);
            }
        } else {
            ipc.SendData("WELRONORDisplayNotFound");
            if (!dma.IsWELRONOR) {
                ToggleUnableToConnectPanel(true);
                // With no display the overlay is removed so the unable-to-connect panel is
                // reachable instead of being covered.
                ToggleLoadingPanel(LoadStatus.NONE);
            }
        }
    }

    public void ToggleUnableToConnectPanel(bool value) {
        if (unableToConnectPanel != null) {
            unableToConnectPanel.SetActive(value);
        }
    }

    public void OpenTroubleShootingGuide() {
        Application.OpenURL("http://www.display-vendor.example/mv-no-welronor");
    }

    /// <summary>
    /// Asks the display window to reconnect through MessageReceived, and rechecks the display from
    /// this window as well.
    /// </summary>
    public void TryReloadCalibrationButton() {
        ipc.SendData("TryReloadCalibration");
        CheckForWELRONORDisplay();
    }

    /// <summary>
    /// Each LoadStatus value sets all three objects, so the result does not depend on what was
    /// shown before.
    /// </summary>
    public void ToggleLoadingPanel(LoadStatus loadType) {
        // Loading WELRONORView Window
        if (loadType == LoadStatus.LKGVIEW) {
            loadingPanel.SetActive(true);
            loadingWelronorText.SetActive(true);
            loadingModelText.SetActive(false);
        }

        // Loading 3D Model
        if (loadType == LoadStatus.MODEL) {
            loadingPanel.SetActive(true);
            loadingWelronorText.SetActive(false);
            loadingModelText.SetActive(true);
        }

        // No loading
        if (loadType == LoadStatus.NONE) {
            loadingPanel.SetActive(false);
            loadingWelronorText.SetActive(false);
            loadingModelText.SetActive(false);
        }
    }

    private void OptOutWindowHandling() {
        // The prompt shows only until a choice has been stored under "OptInStatus", whichever way
        // the user chose.
        if (!PlayerPrefs.HasKey("OptInStatus")) {
            optOutPanel.SetActive(true);
        } else {
            optOutPanel.SetActive(false);
        }
    }

    public void OptInButtonHandler(bool optedIn) {
        if (optedIn) {
            // Only opting in starts Sentry and analytics; both choices are stored and saved so the
            // prompt does not return.
            PlayerPrefs.SetInt("OptInStatus", 1);
            analyticsManager.ConfigureSentry(true);
            analyticsManager.InitializeAnalytics();
        }
        else if (!optedIn) {
            PlayerPrefs.SetInt("OptInStatus", 0);
        }

        optOutPanel.SetActive(false);
        PlayerPrefs.Save();
    }

    public void PrivacyPolicyButton() {
        Application.OpenURL("https://display-vendor.example/privacy-policy");
    }

    public void TermsOfServiceButton() {
        Application.OpenURL("https://display-vendor.example/terms-and-conditions");
    }

    public void BackgroundOnValueChanged() {
        // Applies the chosen background locally, updates the depth slider's state, and sends the
        // index as "BackgroundValue:n".
        if (!dma.IsWELRONOR) {
            environment.BackgroundHandler(backgroundDropdown.value);

            string message = "BackgroundValue:" + backgroundDropdown.value.ToString();

            // Backgrounds 3 and 4 have no depth handling in OnBackgroundDepthSliderChange, so the
            // depth slider is disabled and dimmed while one of them is selected. It is dimmed or
            // brightened only when it changes between enabled and disabled.
            if (backgroundDropdown.value == 3 || backgroundDropdown.value == 4) {
                // The interactable checks keep the dim and its undo paired, so choosing 3 after 4
                // does not dim the slider twice.
                if (zBackgroundSlider.interactable) { DarkenImageColor(zBackgroundSlider.gameObject, true); }
                zBackgroundSlider.interactable = false;
            } else {
                if (!zBackgroundSlider.interactable) { DarkenImageColor(zBackgroundSlider.gameObject, false); }
                zBackgroundSlider.interactable = true;
            }
            ipc.SendData(message);
        }
    }

    public void OnBackgroundDepthSliderChange() {
        if (!dma.IsWELRONOR) {
            string message;
            float zValue = 0;
            // Each background maps the slider's 0–100 onto its own depth range; at 50 the box wall
            // is at 2.5, curved at 53 and simple at 15.
            switch (backgroundDropdown.value) {
                case 0:
                    zValue = MapValue(zBackgroundSlider.value, 0, 100, -5, 10);
                    // The box wall is moved only if the box exists, but the value is still sent to
                    // the display window.
                    if (environment.DynamicBox.IsBoxCreated) {
                        environment.DynamicBox.ChangeBackWallZ(zValue);
                    }
                    message = string.Format("BackgroundDepthValue:Box:{0}", zValue);
                    ipc.SendData(message);
                    break;
                case 1:
                    zValue = MapValue(zBackgroundSlider.value, 0, 100, 6, 100);
                    environment.ChangeCurvedBackgroundDepth(zValue);
                    message = string.Format("BackgroundDepthValue:Curved:{0}", zValue);
                    ipc.SendData(message);
                    break;
                case 2:
                    zValue = MapValue(zBackgroundSlider.value, 0, 100, 0, 30);
                    environment.ChangeSimpleBackgroundDepth(zValue);
                    message = string.Format("BackgroundDepthValue:Simple:{0}", zValue);
                    ipc.SendData(message);
                    break;
                case 3:
                    break;
                case 4:
                    break;
                default:
                    break;
            }
            MatchZDepthTextToSlider();
        }
    }

    /// <summary>
    /// Halves the colour toward black on darken and doubles it back on undo, skipping any child
    /// named "Background"; calls must alternate or the tint drifts.
    /// </summary>
    private void DarkenImageColor(GameObject target, bool darken) {
        Image[] images = target.GetComponentsInChildren<Image>();
        foreach (Image image in images) {
            if (darken) {
                if (image.gameObject.name != "Background") {
                    // Lerp moves all four channels, so red 0.8 becomes 0.4 and alpha 1 stays 1.
                    image.color = Color.Lerp(image.color, Color.black, 0.5f);
                }
            } else {
                if (image.gameObject.name != "Background") {
                    // Undoes the darkening: the colour moves back out from black to twice its
                    // distance, which restores the original tint.
                    image.color = Color.LerpUnclamped(Color.black, image.color, 2);
                }
            }
        }

    }

    private void VersionTextHandler() {
        float versionTextY;
        if (animationPanel.activeSelf) {
            // Raises the label's centre above the animation panel: a 120-high panel and 30-high
            // label give y = 135, while the branch below gives 15.
            versionTextY = animationPanel.GetComponent<RectTransform>().rect.height + buildVersionRT.rect.height / 2;
            buildVersionRT.anchoredPosition = new Vector3(buildVersionRT.anchoredPosition.x, versionTextY);
        } else {
            versionTextY = 0 + buildVersionRT.rect.height / 2;
            buildVersionRT.anchoredPosition = new Vector3(buildVersionRT.anchoredPosition.x, versionTextY);
        }
    }

    public void DepthOfFieldSlider() {
        if (ipc != null) {
            // Maps the slider's own min and max onto dofMinValue and dofMaxValue; a 0–1 slider at
            // 0.5 with a 0–30 range sends 15.
            float dofIntensity = MapValue(depthOfFieldSlider.value, depthOfFieldSlider.minValue, depthOfFieldSlider.maxValue, dofMinValue, dofMaxValue);
            string dofMessage = string.Format("SetDOFIntensity:{0}", dofIntensity);
            ipc.SendData(dofMessage);

            MatchDepthOfFieldTextToSlider();
        }
    }

    public void InspectorLoadModel(string filePath) {
        // Hands the path straight to the loader, whose events then drive the overlay, the lists
        // and the panels.
        mvl.LoadModel(filePath, true);
    }

    public void InspectorUpdateActiveModelFromUI() {
        // set the active model based on the dropdown
        int active = modelsDropdown.value;
        // Skips the call when the dropdown already names the active model.
        if (mvl.ActiveModelIndex != active) {
            mvl.SetModelActive(active);
        }
    }

    public void InspectorPlayAnimationFromUI(int index) {
        var model = mvl.ActiveModel;
        var animManager = model.GetComponent<MV_AnimationManager>();
        // Reads the name from the dropdown, so index 0 passes "None" to PlayAnimation; index must
        // be within the dropdown's options.
        string animName = animationDropdown.options[index].text;
        animManager.PlayAnimation(animName, false);
    }
}
