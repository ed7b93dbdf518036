/*
 * Drives a debug overlay that shows a frame-rate counter and offers buttons to quit, clear saved
 * data, wipe PlayerPrefs or reload the scene. Awake hides the canvas and keeps it across scene
 * loads. Service enables this component and the canvas only in tester mode.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class DebugController : MonoBehaviour 
{
    public GameObject DebugCanvas;
    public GameObject PanelButtons;
    public Text fpsText;
    
    public float m_refreshTime = 0.5f;
    private int   m_frameCounter;
    private float m_timeCounter;
    private float m_lastFramerate;

    /// <summary>
    /// Reached through SendMessage when a duplicate Service object is destroyed, so the persistent
    /// canvas is not left behind twice.
    /// </summary>
    public void DestroyClone()
    {
        Destroy(DebugCanvas);
    }

    public void SetCanvasEnable(bool state)
    {
        DebugCanvas.SetActive(state);
    }
    
    void Awake()
    {
        DebugCanvas.SetActive(false);
        DontDestroyOnLoad(DebugCanvas);
    }

    // Update is called once per frame
    void Update () 
    {
        // Counts frames until the window reaches m_refreshTime, then divides: for example, 31
        // frames over 0.51 s gives about 60.8, which the label shows as 61.
        if(m_timeCounter < m_refreshTime)
        {
            m_timeCounter += Time.deltaTime;
            m_frameCounter++;
        }
        else
        {
            m_lastFramerate = m_frameCounter/m_timeCounter;
            m_frameCounter = 0;
            m_timeCounter = 0.0f;
        }

        // The label is rewritten every frame but changes only when a window closes.
        fpsText.text = Mathf.Ceil(m_lastFramerate).ToString();
    }

    // -- BUTTON ACTIONS --
    public void D_QuitApp()
    {
        Application.Quit();
    }
    public void D_SwitchPanelButtons()
    {
        PanelButtons.SetActive(!PanelButtons.activeInHierarchy);
    }
    public void D_ClearData(bool clearPlayerPrefs)
    {
        // Clear resets the fields to their defaults and rewrites the save file.
        Service.instance.data.Clear();
        if(clearPlayerPrefs) D_ClearPlayerPrefs();
    }
    public void D_ClearPlayerPrefs()
    {
        PlayerPrefs.DeleteAll();
    }
    public void D_ReloadScene()
    {
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }
}
