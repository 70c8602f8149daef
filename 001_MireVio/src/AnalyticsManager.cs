/*
 * Starts Unity Gaming Services analytics and Sentry error reporting on Awake, but only when the
 * stored PlayerPrefs opt-in value is exactly 1. Both methods are public, so other code can also
 * call them directly.
 */
using Sentry.Unity;
using Unity.Services.Analytics;
using Unity.Services.Core;
using UnityEngine;

public class AnalyticsManager : MonoBehaviour
{
    private void Awake()
    {
        // only start collecting when the user has opted in
        if (PlayerPrefs.HasKey("OptInStatus") && PlayerPrefs.GetInt("OptInStatus") == 1)
        {
            InitializeAnalytics();
            ConfigureSentry(true);
        }
    }

    public async void InitializeAnalytics()
    {
        // Data collection is started only on the path that initializes services. If services were
        // already initialized, StartDataCollection is not called here.
        if (UnityServices.State != ServicesInitializationState.Initialized)
        {
            Debug.Log("Initializing analytics");
            await UnityServices.InitializeAsync();
            Debug.Log("Analytics initialized with state: " + UnityServices.State.ToString());
            AnalyticsService.Instance.StartDataCollection();
        }
        else
        {
            Debug.Log("Analytics already initialized with state: " + UnityServices.State.ToString());
        }
    }

    public void ConfigureSentry(bool enableSentry)
    {
        // Init runs whatever flag is passed, so a call with false still initializes Sentry, with
        // Enabled set to false.
        SentryUnity.Init(options =>
        {
            options.Enabled = enableSentry;
        });
    }
}
