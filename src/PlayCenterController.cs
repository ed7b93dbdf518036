/*
 * Connects the game to the CloudOnce services for sign-in, a height leaderboard, achievements and
 * cloud storage of best scores, and updates the sign-in menu to match. Awake subscribes to the
 * Cloud events before calling Initialize, so the sign-in, avatar and load callbacks cannot be
 * missed. The last sign-in state is stored in the PlayerPrefs key "signed" by SignInChanged and
 * read on the next launch to choose how Initialize is called. Scores travel from DataController to
 * CloudVariables in SaveToCloud, and back in OnLoadedDataFromCloud. The leaderboard and
 * achievement overlays start a sign-in instead when the player is signed out.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SocialPlatforms;
using UnityEngine.Events;
using TMPro;
using CloudOnce;

public class PlayCenterController : MonoBehaviour
{
    public GameObject PlayCenterMenu;
    public GameObject PlayCenterButton;

    public Button ButtonSignSwitch;
    public Button ButtonLeaderboard;
    public Button ButtonAchievements;

    public Image PlayCenterIcon;
    public TextMeshProUGUI TextSignInOut;
    public RawImage PlayerAvatarImage;

    public GameObject PlayerAvatarBlock;

    public Texture2D dummyAvatar;

    void Awake()
    {
        Cloud.OnSignedInChanged += SignInChanged;
        Cloud.OnInitializeComplete += InitializeComplete;
        Cloud.OnSignInFailed += SignInFailed;
        Cloud.OnPlayerImageDownloaded += AvatarLoaded;
        Cloud.OnCloudLoadComplete += OnLoadedDataFromCloud;
        Cloud.OnCloudSaveComplete += OnSavedDataToCloud;

        // The second Initialize argument is true only when the previous session ended signed in.
        if(PlayerPrefs.GetInt("signed", 0) == 1)
        {
            Cloud.Initialize(true, true, true);
        }
        else
        {
            Cloud.Initialize(true, false, true);
        }

        // The avatar stays hidden until AvatarLoaded or a sign-in change shows it.
        PlayerAvatarBlock.SetActive(false);
    }

    // UI
    public void PlayCenterMenuToggle()
    {
        PlayCenterMenu.SetActive(!PlayCenterMenu.activeSelf);
    }
    public void SetPlayCenterVisualState(bool isActive)
    {
        PlayerAvatarBlock.SetActive(isActive);
        // The platform icon and the avatar block are shown one at a time; the sign-in label is
        // optional and updated only when assigned.
        PlayCenterIcon.gameObject.SetActive(!isActive);

        if(TextSignInOut != null) TextSignInOut.text = isActive ? "Sign out" : "Sign in";
    }
    // Sign
    public void SignIn()
    {
        Cloud.SignIn(true, null);
    }
    public void SignOut()
    {
        Cloud.SignOut();
    }
    // Platform
    public void ShowAchievementsOverlay()
    {
        if(Cloud.IsSignedIn)
        {
            Cloud.Achievements.ShowOverlay();
        }   
        else
        {
            // When signed out, the tap starts a sign-in, and the player must tap again to see the
            // overlay.
            SignIn();
        }
    }
    public void ShowLeaderboardOverlay()
    {
        if(Cloud.IsSignedIn)
        {
            Leaderboards.TopHeight.ShowOverlay();
        }
        else
        {
            SignIn();
        }
    }
    public void SubmitScore(int score)
    {
        Leaderboards.TopHeight.SubmitScore(score, OnScoreSubmitted);
    }
    public void LoadScores()
    {
        Leaderboards.TopHeight.LoadScores(LoadedScores);
    }
    public void LoadedScores(IScore[] scores)
    {
        Debug.Log("[MyLog] Scores count " + scores.Length);
        // User IDs are kept in the same order as the scores so the loaded profiles can be matched
        // to them; an empty score array gives an empty request.
        string[] userArray = new string[scores.Length];
        for(int i = 0; i < scores.Length; i++)
        {
            userArray[i] = scores[i].userID;
            Debug.Log("[MyLog] " + scores[i].formattedValue);
        }

        Cloud.LoadUsers(userArray, delegate(IUserProfile[] user_profiles) 
        {
            foreach(IUserProfile user_profile in user_profiles)
                Debug.Log("[MyLog] " + user_profile.userName);
        });
    }

    // Cloud
    public void SaveToCloud()
    {
        // When signed out or with cloud save off, nothing is sent, and the scores exist only in
        // the local file.
        if(Cloud.IsSignedIn && Cloud.CloudSaveEnabled)
        {
            CloudVariables.best_count = Service.instance.data.best_count;
            CloudVariables.best_height = Service.instance.data.best_height;
            Cloud.Storage.Save();
        }
    }
    public void LoadFromCloud()
    {
        Cloud.Storage.Load();
    }

    public void OnLoadedDataFromCloud(bool isSuccess)
    {
        if(isSuccess)
        {
            // Cloud values replace the in-memory best scores without calling Save, so the local
            // file is updated only on the next Save.
            Service.instance.data.best_count = CloudVariables.best_count;
            Service.instance.data.best_height = CloudVariables.best_height;
            Debug.Log("[MyLog] Cloud loaded best_count  " + Service.instance.data.best_count);
            Debug.Log("[MyLog] Cloud loaded best_height  " + Service.instance.data.best_height);
        }
        else
        {
            Debug.Log("[MyLog] Failed load from Cloud");
        }
    }
    public void OnSavedDataToCloud(bool isSuccess)
    {
        Debug.Log("[MyLog] Saving data to cloud state: " + isSuccess);
    }
    
    // Cloud Listeners
    public void SignInChanged(bool isSigned)
    {
        if(isSigned)
        {
            Debug.Log("[MyLog] Sign is changed. Now signed in.");
            // The old listener is removed before the new one is added so the single toggle button
            // never calls both SignIn and SignOut.
            ButtonSignSwitch.onClick.RemoveListener(SignIn);
            ButtonSignSwitch.onClick.AddListener(SignOut);
            ButtonLeaderboard.interactable = true;
            ButtonAchievements.interactable = true;

            // The stored flag decides how Awake initializes Cloud on the next launch.
            PlayerPrefs.SetInt("signed", 1);
        }
        else
        {
            Debug.Log("[MyLog] Sign is changed. Now signed out.");
            ButtonSignSwitch.onClick.RemoveListener(SignOut);
            ButtonSignSwitch.onClick.AddListener(SignIn);
            ButtonLeaderboard.interactable = false;
            ButtonAchievements.interactable = false;

            PlayerPrefs.SetInt("signed", 0);
        }

        SetPlayCenterVisualState(isSigned);
    }

    public void InitializeComplete()
    {
        // Unsubscribing itself makes this handler run at most once.
        Cloud.OnInitializeComplete -= InitializeComplete;

        Debug.Log("[MyLog] Initialize Cloud Once Complete");
    }

    public void SignInFailed()
    {
        Cloud.OnInitializeComplete -= SignInFailed;

        Debug.Log("[MyLog] SignInFailed");
    }
    
    // Image avatar loaded event
    public void AvatarLoaded(Texture2D texture)
	{
        Debug.Log("[MyLog] AvatarLoaded");
        PlayerAvatarImage.texture = texture;
        // The avatar block becomes visible only once a texture has arrived.
        PlayerAvatarBlock.SetActive(true);
    }

    public void OnScoreSubmitted(CloudRequestResult<bool> result)
    {
        Debug.Log("[MyLog] OnScoreSubmitted with state: " + result);
    }
}
