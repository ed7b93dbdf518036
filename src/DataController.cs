/*
 * Keeps the player's settings and best scores in public fields and persists them as JSON in a file
 * under the persistent data path. Awake loads the file so other components can read the fields in
 * their Start; a missing or unreadable file is replaced by defaults through Clear, which writes
 * the file and then reads it back. Save copies the fields into the serializable DataFile,
 * overwrites the file, then asks the play-center component to push scores to the cloud. After
 * Start it also listens for remote settings and copies two timing periods into the Service
 * singleton.
 */
using UnityEngine;
using System.IO;
using System;

public class DataController : MonoBehaviour 
{
    public bool sound;
    public bool music;
    public bool ads_free;
    public bool rated;
    public bool tester;
    public int best_height;
    public int best_count;

    /// <summary>
    /// Loading in Awake fills the fields before any Start runs, so Service.Start can already check
    /// tester and rated.
    /// </summary>
    void Awake () 
	{
		Load();
	}

    void Start()
    {
        RemoteSettings.Completed += this.HandleRemoteSettings;
    }
    
    public void Save ()
	{
        DataFile dataFile = new DataFile();

        dataFile.sound = this.sound;
        dataFile.music = this.music;
        dataFile.ads_free = this.ads_free;
        dataFile.rated = this.rated;
        dataFile.tester = this.tester;
        dataFile.best_height = this.best_height;
        dataFile.best_count = this.best_count;

        // JsonUtility uses the DataFile field names as JSON keys, so renaming a field drops its
        // stored value on the next load.
        File.WriteAllText (Application.persistentDataPath + "/gameData.dat", JsonUtility.ToJson (dataFile));

        // This only checks that the reference is set; SaveToCloud does nothing unless the player
        // is signed in with cloud save enabled.
        if(Service.instance.playCenter != null) Service.instance.playCenter.SaveToCloud();
	}
	
    public void Load ()
	{
        // Any failure while reading or parsing, such as malformed JSON, is logged and replaced by
        // defaults, so the old file contents are lost.
        try{
		    if (File.Exists (Application.persistentDataPath + "/gameData.dat"))
		    {
				DataFile dataFile = JsonUtility.FromJson<DataFile> (File.ReadAllText (Application.persistentDataPath + "/gameData.dat"));

				this.sound = dataFile.sound;
                this.music = dataFile.music;
                this.ads_free = dataFile.ads_free;
                this.rated = dataFile.rated;
                this.tester = dataFile.tester;
                this.best_height = dataFile.best_height;
                this.best_count = dataFile.best_count;
            }
            else
            {
                Clear();
            }
        }
        catch(Exception e)
        {
            Debug.Log(e.Message);
            Clear();
        }
	}
	
    public void Clear()
    {
        DataFile dataFile = new DataFile();
        dataFile.sound = true;
        dataFile.music = true;
        dataFile.ads_free = false;
        dataFile.rated = false;
        dataFile.tester = false;
        // The best height starts from the PlayerPrefs key "bestScore", or 0 when that key is
        // absent.
        dataFile.best_height = PlayerPrefs.GetInt("bestScore", 0);
        dataFile.best_count = 0;

        File.WriteAllText (Application.persistentDataPath + "/gameData.dat", JsonUtility.ToJson (dataFile));

        // Reading back makes the fields equal to what was just written; Clear does not call Save,
        // so nothing is pushed to the cloud here.
        Load();
    }
        
    private void HandleRemoteSettings(bool wasUpdatedFromServer,bool settingsChanged,int serverResponse)
    {
        // GetFloat returns its second argument when the key is missing, so the current period is
        // kept unless the server sends one.
        Service.instance.rate_trigger_period = RemoteSettings.GetFloat("rate_trigger_period", Service.instance.rate_trigger_period);

        float new_ad_trigger_period = RemoteSettings.GetFloat("google_play_ad_trigger_period", Service.instance.ad_trigger_period);
        Service.instance.ad_trigger_period = new_ad_trigger_period;

        Debug.Log("[MyLog] Got ad_trigger_period " + new_ad_trigger_period);
    }
        
    /// <summary>
    /// Mirrors the component's fields so JsonUtility can serialize a plain [Serializable] class.
    /// </summary>
    [Serializable]
    public class DataFile
    {
        public bool sound;
        public bool music;
        public bool ads_free;
        public bool rated;
        public bool tester;
        public int best_height;
        public int best_count;
    }
}
