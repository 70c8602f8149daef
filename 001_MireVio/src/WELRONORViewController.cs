using MireVio;
using UnityEngine;
using UnityEngine.SceneManagement;

using MireVio.DualMonitorApplication;


/// <summary>
/// Opens the holographic view process on startup and on request; it is disabled in the editor.
/// </summary>
public class WELRONORViewController : MonoBehaviour
{  
    // "Private"
    DualMonitorApplicationManager manager;
    DualMonitorApplicationBaseIPC ipc;
    UIController uiController;

    void Awake()
    {
        if (Application.isEditor)
        {
            this.enabled = false;
            return;
        }
        
    }
    
    /// <summary>
    /// Calibration must load before the display count is read, or LaunchWELRONORView may see no display.
    /// </summary>
    async void Start()
    {
        // manager is used to select display to open the welronor view (dont change this)
        manager = GetComponent<DualMonitorApplicationManager>();
        // ipc stands for inter process communication (dma (dual monitor applicationManager) talking with the ipc to comunicate with 2d app also dont change this)
        ipc = FindAnyObjectByType<DualMonitorApplicationBaseIPC>();
        // ui controller controlls the loading spinners for the 2d and welronor launch aswell as the build loading spinner
        uiController = FindAnyObjectByType<UIController>();
        // This should happen before the 2D/3D windows get opened
        if (WELRONORDisplaySystem.IsLoading)
        {
            await WELRONORDisplaySystem.WaitForCalibrations();
        }
        
        LaunchWELRONORView();
        
    }
    
    // Relaunch method used for changing the display the welronor view opens on (like switching it between a 2d and welronor display).
    public void ReLaunchWELRONORView()
    { 
        // Close all previous Processes otherwise they will respawn if they detect the display being removed.
        manager.CloseProcess();
        // Launches new process after the previous is closed
        Debug.Log("close last process");
        // Closing first matters: an old process left open respawns when its display disappears.
        LaunchWELRONORView();
    }

    // starts the welronor view process and toggles loading spinner accordingly
    private void LaunchWELRONORView()
    {
        // With no holographic display nothing launches and the loading panel is not shown.
        if (WELRONORDisplaySystem.WELRONORDisplayCount > 0)
        {
            uiController.ToggleLoadingPanel(UIController.LoadStatus.LKGVIEW);
            manager.StartProcess();
            Debug.Log("relaunch new process");
        }
        else
        {
            Debug.Log("cant open new process coz no display is found");
        }
    }
}
