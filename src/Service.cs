/*
 * Serves as the single persistent hub that other scripts reach through Service.instance to get the
 * ads, rating, data, debug and play-center components on the same object. Awake keeps the first
 * instance across scenes and destroys any later one along with its persistent canvases. Update
 * advances an ad timer and a rate timer until each reaches its period; TriggerBreak, called at
 * natural pauses, then offers the rating dialog first and otherwise an interstitial. Tester mode
 * is unlocked by rapid taps on a hidden button and saved, so Start restores it on the next launch.
 */
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Service : MonoBehaviour
{
    public const string APP_NAME = "Steady Stack";
    public const string APPSTORE_ID = "1446256363";

    public static Service instance;

    public AdsController ads;
    public InAppController inApp;
    public RateAppController rateApp;
    public DataController data;
    public DebugController debug;
    public PlayCenterController playCenter;

    // ads timer per n seconds
    public float ad_trigger_period;
    public float rate_trigger_period;
    public float ad_timer;
    public float rate_timer;
    private bool ready_ad;
    private bool ready_rate;

    // for debug
    float debug_unlock_timer;
    float debug_clicks;
    const float debug_clicks_to_unlock = 7;
    
    void Awake()
    {
        if (instance == null) 
        {
            DontDestroyOnLoad (gameObject);
			instance = this;
		} 
		else if (instance != this) 
        {
            // SendMessage reaches every component on this object with DestroyClone, here the debug
            // and rating controllers, whose canvases were kept across scenes on their own.
            gameObject.SendMessage("DestroyClone");
            Destroy(gameObject);
		}

        ads = GetComponent<AdsController>();
        inApp = GetComponent<InAppController>();
        rateApp = GetComponent<RateAppController>();
        data = GetComponent<DataController>();
        debug = GetComponent<DebugController>();
        playCenter = GetComponent<PlayCenterController>();

        // The FPS counter stays off unless Start finds tester mode saved.
        debug.enabled = false;
        
        Application.targetFrameRate = 60;
    }

    void Start()
    {
        if(data.tester)
        {
            SetTesterModeActive(true);
        }

        if(data.rated)
        {
            rateApp.DestroyRateAppSystem();
        }
    }

    void Update()
    {
        if(Input.GetKeyDown(KeyCode.R))
        {
            SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
        }

        if(Input.GetKeyDown(KeyCode.Escape))
        {
            Application.Quit();
        }

        // This counts the time since the last unlock tap; DebugUnlockButton resets it to 0.
        if(!data.tester) 
            debug_unlock_timer += Time.deltaTime;

        // if not ads free, then check timer
        if(!data.ads_free && !ready_ad)
            ad_timer += Time.deltaTime;

        // if not rated
        if(!data.rated && !ready_rate)
            rate_timer += Time.deltaTime;


        // check for enough time passed
        if(ad_timer >= ad_trigger_period) 
            ready_ad = true;

        // A ready flag stops its timer and stays true until a Reset method clears it; with a
        // period of 60, the flag sets after 60 s of play.
        if(rate_timer >= rate_trigger_period)
            ready_rate = true;
    }

    // Если юзер покупает отключение рекламы
    public void DisableAds()
    {
        data.ads_free = true;
        // The flag is saved before the banner is hidden so the purchase persists even if ad calls
        // fail.
        data.Save();

        ads.SetBannerActive(false);
    }

    /// <summary>
    /// The rating dialog wins over an ad at the same break. The ad timer is reset before
    /// ShowInterstitial, so if no ad is loaded yet the next attempt still waits a full period.
    /// </summary>
    public void TriggerBreak()
    {
        if(!data.rated && rateApp != null && ready_rate)
        {
            rateApp.ShowRateAppDialog();
        }
        else if(data.ads_free)
        {
            Debug.Log("[MyLog] this is paid app! ads_free is true");
        }
        else if(ads == null)
        {
            Debug.Log("[MyLog] ads is null");
        }
        else if(!ready_ad)
        {
            Debug.Log("[MyLog] ad_timer is too low: " + ad_timer + " but need to be >= " + ad_trigger_period);
        }
        else
        {
            Debug.Log("[MyLog] ShowInterstitial called");

            ResetAdTimer();
            ads.ShowInterstitial();
        }
    }
    public void ShowBanner()
    {
        if(data.ads_free)
        {
            Debug.Log("[MyLog] Banner show canceled. App is paid.");
            return;
        }

        ads.SetBannerActive(true);
    }
    public void HideBanner()
    {
        ads.SetBannerActive(false);
    }

    public void ResetAdTimer()
    {
        ad_timer = 0;
        ready_ad = false;
    }

    public void ResetRateTimer()
    {
        rate_timer = 0;
        ready_rate = false;
    }

    public void DebugUnlockButton()
    {
        // Only taps that come within 0.3 s of the previous one count; a slower tap resets the
        // count to 0. The first tap after a pause gives 0, so 8 quick taps reach the 7 needed.
        if(debug_unlock_timer <= 0.3f)
        {
            debug_clicks ++;
        }
        else
        {
            debug_clicks = 0;
        }

        if (debug_clicks >= debug_clicks_to_unlock && !data.tester)
        {
            SetTesterModeActive(true);
        }

        debug_unlock_timer = 0;
    }
    public void SetTesterModeActive(bool state)
    {
        debug.enabled = state;
        debug.SetCanvasEnable(state);

        data.tester = state;
        // Saving stores the flag so Start re-enables tester mode on later launches; Save also
        // pushes best scores to the cloud when possible.
        data.Save();
    }
}
