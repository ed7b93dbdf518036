/*
 * Replaces this object's TextMeshPro text with ruText on Russian or Ukrainian systems; otherwise
 * the component removes itself.
 */
using GoogleMobileAds.Api;
using UnityEngine;

public class RussianText : MonoBehaviour
{
    [TextArea(3, 10)]
    public string ruText;

    void Start()
    {
        if(Application.systemLanguage == SystemLanguage.Russian || Application.systemLanguage == SystemLanguage.Ukrainian)
        {
            GetComponent<TMPro.TextMeshProUGUI>().text = ruText;
        }
        else
        {
            Destroy(this);
        }
    }
}
