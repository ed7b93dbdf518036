/*
 * Runs a stacking round. A ghost block appears at a random free spot around the last placed block,
 * and planting adds a block to a physics-driven Stack whose tipping ends the round. StartGame and
 * RestartGame move the state from Menu to Game, and the state goes to GameOver once Stack spins
 * faster than a threshold. UpdateUI shows the panel and camera setup for the current state. Height
 * and block count drive a scrolling scale, a record pointer, sounds and achievements, and
 * UpdateResults writes the bests back to the shared data.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

public class GameController : MonoBehaviour
{
    public GameObject Stack;
    public GameObject startBlock;
    public GameObject prefabBlock;
    public GameObject ghostBlock;
    public float ghostTime;
    public GameObject ghostCenter;
    public List<GameObject> ghostPositions;
    /// <summary>
    /// Set true by RestartGame and false by UpdateUI when entering the menu state.
    /// </summary>
    public static bool freeCam = false;
    /// <summary>
    /// Seconds since a ghost was last shown or a block was planted; compared against ghostTime.
    /// </summary>
    float ghostTimer = 0;
    /// <summary>
    /// Index into ghostPositions of the last chosen spot; each new pick differs from it.
    /// </summary>
    int randomIndex = 0;

    public List<GameObject> clonedCubes = new List<GameObject>();

    public float DifficultyLevelsCount = 50;
    public float DifficultyHeightLimit = 6;

    public int currentHeight = 0;
    /// <summary>
    /// Rounded Y of the highest planted block; a new block raises currentHeight only when its
    /// rounded Y exceeds this.
    /// </summary>
    public float currentY = 0;
    public int currentCount = 0;

    public TextMeshProUGUI currentCountText;
    public TextMeshProUGUI resultCountText;
    public TextMeshProUGUI resultBestCountText;
    public TextMeshProUGUI resultHeightText;
    public TextMeshProUGUI resultBestHeightText;

    public int bestHeight;
    public int bestCount;
    /// <summary>
    /// Highest number label on the scale; starts at 10 and grows so labels stay ten above the
    /// current height.
    /// </summary>
    public int gradeCount = 10;

    public GameObject metrica;
    public GameObject grade;
    public GameObject heightPointer;
    public GameObject recordPointer;
    public float CamAutoSpeedDefault = 0.04f;
    public GameObject MenuUI;
    public GameObject GameUI;
    public GameObject GameOverUI;
    public GameObject OptionsUI;
    public GameObject PlantButton;
    public GameObject Level;
    public GameObject HowToUI;

    public enum State
    {
        Menu,
        Game,
        GameOver,
        Options
    }
    public State CurrentState;
    void Start()
    {
        // Quitting before a round saves these, so they start from the saved bests.
        bestHeight = Service.instance.data.best_height;
        bestCount = Service.instance.data.best_count;
        CurrentState = State.Menu;
        UpdateUI();
    }

    void Update()
    {
        // R reloads the scene in any state; Escape quits only from the menu.
        if (Input.GetKeyDown(KeyCode.R))
        {
            SceneManager.LoadScene("scene");
        }
        if (Input.GetKeyDown(KeyCode.Escape) && CurrentState == State.Menu)
        {
            Application.Quit();
        }

        if (CurrentState != State.Game)
        {
            return;
        }
        ShowRandomGhost();

        // StartCoroutine runs GameOver up to its first yield at once, so CurrentState leaves Game
        // this frame and the coroutine is not started again next frame.
        if (Stack.GetComponent<Rigidbody>().angularVelocity.magnitude > 0.06f)
        {
            StartCoroutine("GameOver");
        }
    }
    private void LateUpdate()
    {
        // BuildNewBlock and RestartGame deactivate Stack; it is switched back on here at the next
        // LateUpdate.
        if (!Stack.activeInHierarchy)
        {
            Stack.SetActive(true);
        }
    }
    public void StartGame()
    {
        MenuUI.SetActive(false);
        // On first play the how-to panel opens instead; closing it through ShowHideHowTo calls
        // StartGame again, which then takes the other branch.
        if (PlayerPrefs.GetInt("HowToShowed", 0) == 0)
        {
            ShowHideHowTo();
        }
        else
        {
            iTween.MoveTo(Level, Vector3.zero, 3);
            // The delay matches the three-second Level tween, so the round begins once Level has
            // arrived.
            Invoke("RestartGame", 3f);
        }
    }
    public void ShowHideHowTo()
    {
        if (HowToUI.activeInHierarchy)
        {
            if (PlayerPrefs.GetInt("HowToShowed", 0) == 0)
            {
                PlayerPrefs.SetInt("HowToShowed", 1);
            }
            HowToUI.SetActive(false);
            StartGame();
        }
        else
        {
            HowToUI.SetActive(true);
        }
    }
   
    public void GoMenu()
    {
        // Reverses the StartGame tween, sliding Level down by 150.
        iTween.MoveTo(Level, new Vector3(0, -150, 0), 3);
        CurrentState = State.Menu;
        UpdateUI();
    }
    public void RestartGame()
    {
        if (!AudioController.instance.musicSource.isPlaying)
        {
            AudioController.instance.musicSource.Play();
        }
        // ghostCenter may be parented to the last planted cube; moving it under startBlock first
        // keeps it from being destroyed with the cubes.
        ghostCenter.transform.position = startBlock.transform.position;
        ghostCenter.transform.parent = startBlock.transform;

        foreach (GameObject cube in clonedCubes)
        {
            Destroy(cube);
        }
        // Each planted block added one to the stack's mass.
        Stack.GetComponent<Rigidbody>().mass -= clonedCubes.Count;
        clonedCubes.Clear();

        Stack.transform.position = Vector3.zero;
        Stack.transform.rotation = Quaternion.identity;
        Stack.GetComponent<Rigidbody>().isKinematic = false;

        Stack.GetComponent<Rigidbody>().velocity = Vector3.zero;
        Stack.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
        Stack.SetActive(false);

        bestHeight = Service.instance.data.best_height;
        bestCount = Service.instance.data.best_count;

        currentHeight = 0;
        // Starting from the start block's Y means any block whose rounded Y lies above it counts
        // toward height.
        currentY = startBlock.transform.position.y;

        SetMetricaToValue(0);

        if (bestHeight > 0)
        {
            recordPointer.SetActive(true);
            // Each height unit is 100 on the scale, so a best of 3 places the pointer at y 304.5.
            recordPointer.GetComponent<RectTransform>().anchoredPosition = new Vector2(-10, (bestHeight * 100) + 4.5f);
            recordPointer.transform.SetAsLastSibling();
        }
        else { recordPointer.SetActive(false); }


        // Resets the colour that reaching a record changes in BuildNewBlock.
        heightPointer.GetComponent<TextMeshProUGUI>().color = new Color32(0, 44, 255, 255);

        currentCount = 0;
        currentCountText.text = currentCount.ToString();
        iTween.RotateTo(PlantButton, new Vector3(0, 0, 360), 0.8f);
        freeCam = true;

        CurrentState = State.Game;
        UpdateUI();
    }
    /// <summary>
    /// Places a block at newPosition under Stack, then updates height, count, record, sound, mass,
    /// ghost anchor, camera and achievements. With animate, the block spawns at ghostCenter and
    /// slides and grows into place over 0.3 s. Its collider turns solid only when the tween calls
    /// CubeBuildComplete. Without animate, the block appears in place with a solid collider.
    /// </summary>
    void BuildNewBlock(Vector3 newPosition, Quaternion rotation, bool animate)
    {
        ghostBlock.SetActive(false);
        GameObject newCube;
        if (animate)
        {
            newCube = Instantiate(prefabBlock, ghostCenter.transform.position, rotation, Stack.transform);
            iTween.MoveTo(newCube, iTween.Hash("position", newPosition, "time", 0.3f, "easetype", iTween.EaseType.easeOutBack,
                "oncomplete", "CubeBuildComplete", "oncompletetarget", this.gameObject, "oncompleteparams", newCube));
            newCube.transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
            iTween.ScaleTo(newCube, Vector3.one, 0.3f);
        }
        else
        {
            newCube = Instantiate(prefabBlock, newPosition, rotation, Stack.transform);
            newCube.GetComponent<BoxCollider>().isTrigger = false;
        }

        Color cubeColor = new Color(Random.Range(0f, 1f), Random.Range(0f, 1f), Random.Range(0f, 1f));
        newCube.GetComponent<MeshRenderer>().material.color = cubeColor;

        clonedCubes.Add(newCube);
        // With currentY 2, a block at y 2.8 rounds to 3 and adds a level, while one at y 2.2
        // rounds to 2 and counts as a side placement.
        if (Mathf.RoundToInt(newPosition.y) > currentY)
        {
            currentY = Mathf.RoundToInt(newPosition.y);
            currentHeight++;
            SetMetricaToValue(currentHeight * 100);
            AudioController.instance.PlaySound(AudioController.instance.blockPlantTop, 0.2f);
        }
        else
        {
            AudioController.instance.PlaySound(AudioController.instance.blockPlantSide, 0.2f);
        }

        // bestHeight already includes this block, so the check fires on reaching or tying the
        // stored best; hiding recordPointer limits it to once per round.
        bestHeight = (currentHeight > bestHeight) ? currentHeight : bestHeight;
        if (currentHeight >= bestHeight && recordPointer.activeInHierarchy)
        {
            heightPointer.GetComponent<TextMeshProUGUI>().color = recordPointer.GetComponent<TextMeshProUGUI>().color;
            recordPointer.SetActive(false);
            AudioController.instance.PlaySound(AudioController.instance.newRecord, 0.5f);
        }
            currentCount++;
        currentCountText.text = currentCount.ToString();

        Stack.GetComponent<Rigidbody>().mass++;
        // The ghost anchor moves to the new cube, so the next ghost spots and the next animated
        // block start from it.
        ghostCenter.transform.parent = newCube.transform;
        ghostCenter.transform.localPosition = Vector3.zero;
        ghostCenter.transform.localScale = Vector3.one;
        // Reset so the next ghost waits a full interval after planting.
        ghostTimer = 0;
        SmartCamera.instance.ChangeTarget(newPosition, 0.3f);
        Stack.SetActive(false);
        // Thresholds are checked on every placement, so each unlock call repeats for every block
        // past its threshold.
        if (currentHeight >= 5)
        {
            CloudOnce.Achievements.Worker.Unlock(null);
        }
        if (currentHeight >= 10)
        {
            CloudOnce.Achievements.Master.Unlock(null);
        }
        if (currentHeight >= 50)
        {
            CloudOnce.Achievements.Architector.Unlock(null);
        }
        if (currentCount >= 30)
        {
            CloudOnce.Achievements.Designer.Unlock(null);
        }
        if (currentCount >= 100)
        {
            CloudOnce.Achievements.Creator.Unlock(null);
        }

    }

    /// <summary>
    /// Tweens metrica's anchored Y from its current value to -value over 0.3 s, calling
    /// UpdateMetricaValue at each step, so the scale scrolls down as height grows.
    /// </summary>
    public void SetMetricaToValue(float value)
    {
        iTween.ValueTo(this.gameObject, iTween.Hash("from", metrica.GetComponent<RectTransform>().anchoredPosition.y, "to", -value, "time", 0.3f,
            "onupdatetarget", this.gameObject, "onupdate", "UpdateMetricaValue", "easetype", iTween.EaseType.easeOutBack));

        // Adds at most one label per call: at height 1, 11 > 10 makes gradeCount 11 and places
        // label 11 at y 1100.
        if (currentHeight + 10 > gradeCount)
        {
            gradeCount++;
            GameObject newGrade = Instantiate(grade, metrica.transform);
            newGrade.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 100 * gradeCount);
            newGrade.GetComponent<RectTransform>().localScale = Vector3.one;
            newGrade.GetComponentInChildren<TextMeshProUGUI>().text = gradeCount.ToString();
        }
    }

    public void UpdateMetricaValue(float newValue)
    {
        metrica.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, newValue);
    }

    void CubeBuildComplete(GameObject cube)
    {
        // Until this runs, the animated block's collider is a trigger, so it makes no physical
        // contact while it slides in.
        cube.GetComponent<BoxCollider>().isTrigger = false;
    }

    /// <summary>
    /// Records and submits the round at once, then waits three seconds before calling TriggerBreak
    /// and showing the game-over panel; until then the game UI stays up.
    /// </summary>
    IEnumerator GameOver()
    {
        AudioController.instance.musicSource.Stop();
        CurrentState = State.GameOver;
        ghostBlock.SetActive(false);
        SmartCamera.instance.ChangeTarget(Vector3.zero, 1);
        SmartCamera.instance.ChangeDistance(50, 1);
        iTween.RotateTo(PlantButton, new Vector3(0, 0, 180), 0.8f);

        UpdateResults();
        // Submits height, not block count.
        Service.instance.playCenter.SubmitScore(currentHeight);
        AudioController.instance.PlaySound(AudioController.instance.gameOver, 1f);
        yield return new WaitForSeconds(3);
        Service.instance.TriggerBreak();

        UpdateUI();
    }

    public void DebugGameOver()
    {
        StartCoroutine(GameOver());
    }
    private void OnApplicationQuit()
    {
        UpdateResults();
    }

    /// <summary>
    /// Keeps the larger of the current and best values for both height and count, shows them on the
    /// result texts and saves them, so bests never drop across calls.
    /// </summary>
    public void UpdateResults()
    {
        bestHeight = (currentHeight > bestHeight) ? currentHeight : bestHeight;
        bestCount = (currentCount > bestCount) ? currentCount : bestCount;

        resultCountText.text = currentCount.ToString();
        resultBestCountText.text = bestCount.ToString();
        resultHeightText.text = currentHeight.ToString();
        resultBestHeightText.text = bestHeight.ToString();

        Service.instance.data.best_height = bestHeight;
        Service.instance.data.best_count = bestCount;
        Service.instance.data.Save();
    }
    /// <summary>
    /// In Game, once ghostTimer passes ghostTime, this tries a new ghost spot. A spot is rejected
    /// when a line from ghostCenter to it hits a collider, or when it lies more than 0.1 below the
    /// start block. The timer is not reset in that case, so the next frame tries again.
    /// </summary>
    void ShowRandomGhost()
    {
        ghostTimer += Time.deltaTime;
        if (ghostTimer > ghostTime)
        {
            GetNewRandomIndex();

            if (Physics.Linecast(ghostCenter.transform.position, ghostPositions[randomIndex].transform.position) ||
                ghostPositions[randomIndex].transform.position.y + 0.1f < startBlock.transform.position.y)
            {
                GetNewRandomIndex();
                return;
            }


            ghostBlock.SetActive(true);
            ghostBlock.transform.localScale = Vector3.zero;
            iTween.ScaleTo(ghostBlock, iTween.Hash("scale", Vector3.one, "time", 0.15f, "easetype", iTween.EaseType.easeOutBack));
            // The lower bound of the interval shrinks with height: height 5 gives 0.45, so
            // ghostTime falls in [0.45, 0.5), and from height 20 on the bound stays at 0.3.
            float value = 0.5f - 0.01f * currentHeight;
            float clampedValue = Mathf.Clamp(value, 0.3f, 0.5f);
            ghostTime = Random.Range(clampedValue, 0.5f);
            ghostBlock.transform.position = ghostPositions[randomIndex].transform.position;
            ghostTimer = 0;


        }
    }

    void GetNewRandomIndex()
    {
        // The int overload excludes 6 and yields 0 to 5, so ghostPositions needs at least six
        // entries; repeating the last index re-rolls.
        int newRandomIndex = Random.Range(0, 6);
        if (newRandomIndex == randomIndex)
        {
            GetNewRandomIndex();
        }
        else
            randomIndex = newRandomIndex;
    }

    public void BuildNewBlockAtGhost(bool animate)
    {
        // Planting needs a visible ghost; BuildNewBlock hides it, so one ghost yields one block.
        if (!ghostBlock.activeInHierarchy)
        {
            return;
        }
        BuildNewBlock(ghostBlock.transform.position, ghostBlock.transform.rotation, animate);
    }
    public void UpdateUI()
    {
        // Hides the three main panels before showing the one for CurrentState.
        MenuUI.SetActive(false);
        GameUI.SetActive(false);
        GameOverUI.SetActive(false);
        switch (CurrentState)
        {
            case State.Menu:
                MenuUI.SetActive(true);
                // Menu uses a distant, slowly turning camera; Game below uses a close camera aimed
                // at the start block.
                SmartCamera.instance.ChangeDistance(200, 1);
                SmartCamera.instance.xAutoSpeed = -0.02f;
                freeCam = false;
                break;
            case State.Game:
                GameUI.SetActive(true);
                SmartCamera.instance.xAutoSpeed = -1.5f;
                SmartCamera.instance.ChangeAutoSpeed(CamAutoSpeedDefault, 1);
                SmartCamera.instance.ChangeDistance(20, 1);
                SmartCamera.instance.ChangeTarget(startBlock.transform.position, 1);
                break;
            case State.GameOver:
                GameOverUI.SetActive(true);
                break;
            case State.Options:
                OptionsUI.SetActive(true);
                break;
        }
    }
    public void SwitchObject(GameObject obj)
    {
        // Flips obj based on its hierarchy active state.
        obj.SetActive(!obj.activeInHierarchy);
    }


}
