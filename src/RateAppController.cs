/*
 * Shows a prompt asking the player to rate the app, kept alive across scene loads. Service opens
 * it at a break once its timer is ready. Answering yes opens the store page, and yes or no marks
 * the app as rated and removes the prompt and this component. Every answer resets the rate timer.
 */
using UnityEngine;
using UnityEngine.UI;

public class RateAppController : MonoBehaviour 
{
    public GameObject RateAppUI;

    public void DestroyClone()
    {
        Destroy(RateAppUI);
    }

    void Awake()
    {
        RateAppUI.SetActive(false);
        // DestroyClone removes this persistent UI when a duplicate Service object is torn down.
        DontDestroyOnLoad(RateAppUI);
    }

    public void ShowRateAppDialog()
    {
        RateAppUI.SetActive(true);
    }

    public void RateDialogButton(string answerCode)
    {
        if(answerCode == "yes")
        {
            GoRateApp();
        }
        else if(answerCode == "no")
        {
            SetAppAsRated();
        } 
        else if(answerCode == "later")
        {
            RateAppUI.SetActive(false);
        }

        RateAppUI.SetActive(false);

        Service.instance.ResetRateTimer();
    }

    public void GoRateApp()
    {
        // The market URI with the app's package identifier opens its store listing.
        Application.OpenURL("market://details?id=" + Application.identifier);
        SetAppAsRated();
    }
    
    private void SetAppAsRated()
    {
        Service.instance.data.rated = true;
        Service.instance.data.Save();

        DestroyRateAppSystem();
    }
    
    public void DestroyRateAppSystem()
    {
        Destroy(RateAppUI);
        // Once destroyed, the Service.rateApp reference compares equal to null, so TriggerBreak
        // stops offering the dialog.
        Destroy(this);
    }
}
