/*
 * Runs the main scenario scene of a script-driven story player. The ScriptUpdate coroutine loops:
 * it waits on every IForceWait and ISkippableWait component, autosaves, applies auto or skip mode,
 * waits until waitController is idle, then calls scriptController.Process until it returns 2.
 * During Process the script controller calls back into the public methods here to show messages,
 * draw sprites, backgrounds, animations and films, play sound, set waits and open selects. Taps,
 * long presses, drags, menus and the auto/skip toggles act on the same wait state and on
 * Time.timeScale, which is set to 0 to pause. Save and Load write and read the scene state in one
 * fixed order, so the two must change together.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Scene controller. The script addresses sprites and animations by integer ids, and this class
/// maps those ids onto fixed pools of scene objects.
/// </summary>
public class GameMainContoller : MonoBehaviour
{
    // Script
    public ScriptController scriptController;
    /// <summary>
    /// Its IsEnableProcess gates script progress, manual saves and menu drags. Its isInputWait and
    /// isSelectWait flags are set and cleared from here.
    /// </summary>
    public WaitController waitController;
    
    // UI
    public float windowFadeTime = 0.5f;
    /// <summary>
    /// Seconds between steps while skip is on. It is waited with WaitForSecondsRealtime, so a
    /// paused timeScale does not stretch it.
    /// </summary>
    public float skipWait = 0.02f;

    public CanvasGroup uiCanvasGroup;
    /// <summary>
    /// Handle of the running fade, so that a new Show or Hide can stop it first. Without this, two
    /// fades would drive the same CanvasGroup at once.
    /// </summary>
    Coroutine uiCanvasCoroutine = null;
    public CanvasGroup messageCanvasGroup;
    Coroutine messageCanvasCoroutine = null;
    public CanvasGroup footerMenuCanvasGroup;
    Coroutine footerMenuCanvasCoroutine = null;
    /// <summary>
    /// Set by a long press together with timeScale 0. The next OnPressNext or a return to scroll
    /// item 0 ends the pause instead of advancing the script.
    /// </summary>
    bool isPause = false;

    public Toggle autoToggle; 
    public GameObject autoAnime;
    public Toggle skipToggle;
    public GameObject skipAnime;

    public Button quickSaveButton;
    public QuickSaveBalloon quickSavePopupBalloon;
    public QuickSaveBalloon quickSaveDescriptionBalloon;
    public Text quickSaveDescriptionText;
    public Button quickLoadButton;

    public MessageWindow messageWindow;
    public GameObject messageWaitIcon;
    /// <summary>
    /// Starts true, so the first SetMessage or AddMessage fades the message canvas in. It is also
    /// written to and read from save data.
    /// </summary>
    bool isMessageHide = true;
    
    public CanvasGroup menuCanvas;
    public FixedLoopScrollRect scrollMenu;
    /// <summary>
    /// Set only when OnBeginDrag accepted the drag. OnDrag and OnEndDrag ignore gestures that began
    /// while the script was busy.
    /// </summary>
    bool isDragging = false;
    public RectTransform mainWindowTransform;
    public LogWindow logWindow;
    public SaveWindow saveWindow;
    public SaveWindow loadWindow;
    public ConfigWindow configWindow;
    
    // Background and Objects
    public SpriteCanvas spriteCanvas;
    public Background background;
    /// <summary>
    /// True once any DrawBG* call has run since the current loop iteration began. ReleaseObjects
    /// then keeps the background instead of releasing it.
    /// </summary>
    bool reservedBackground = false;
    public SpriteObject[] spriteObjects;
    /// <summary>
    /// Script sprite id to pooled SpriteObject. An id leaves the map when it is faded, redrawn or
    /// cleared by a scene change.
    /// </summary>
    Dictionary<int, SpriteObject> spriteObjectDictionary = new Dictionary<int, SpriteObject>();
    /// <summary>
    /// Sprites drawn since this loop iteration began. ReleaseObjects spares them.
    /// </summary>
    List<SpriteObject> reservedSpriteObjects = new List<SpriteObject>();
    /// <summary>
    /// Decal sprite name to base sprite name, handed to every SpriteObject draw. It starts as a
    /// copy of the resource table, SetDecalSprite can change it, and it is saved in full.
    /// </summary>
    Dictionary<string, string> decalSpriteDictionary = new Dictionary<string, string>();
    /// <summary>
    /// Baseline filled once in Start from resources. Load restores decalSpriteDictionary from it
    /// before applying the saved entries.
    /// </summary>
    Dictionary<string, string> resourcedDecalSpriteDictionary = new Dictionary<string, string>();
    public AnimationObject[] animationObjects;
    /// <summary>
    /// Script animation id to pooled AnimationObject. Unlike sprites, a redraw with the same id
    /// reuses the same object.
    /// </summary>
    Dictionary<int, AnimationObject> animationObjectDictionary = new Dictionary<int, AnimationObject>();
    /// <summary>
    /// Animations drawn or reinitialized since this loop iteration began. ReleaseObjects spares
    /// them.
    /// </summary>
    List<AnimationObject> reservedAnimationObjects = new List<AnimationObject>();

    public SelectWindow selectWindow;
    public Film film;

    // Wait
    IForceWait[] forceWaitObjects;
    /// <summary>
    /// True from the start of each loop iteration until no force wait remains. OnPressNext ignores
    /// taps while it is set.
    /// </summary>
    bool isForceWait = false;
    ISkippableWait[] skippableWaitObjects;
    /// <summary>
    /// True until the skippable-wait phase of the iteration ends. OnChangeAuto only advances at
    /// once when this is false.
    /// </summary>
    bool isSkippableWait = false;

    // Replay
    public Button[] noNeedForReplayButtons;

    // Movie
    bool isMovieScript = false;
    /// <summary>
    /// Kept from StartMovieScript so that OnScriptChange stops the BGM again when the movie script
    /// ends.
    /// </summary>
    bool stopSoundWhenMovieScript = false;
    public Button movieScriptWindow;

    void Awake()
    {
        
    }

    /// <summary>
    /// Order matters here. The wait objects and the scroll callback are gathered first. The decal
    /// tables are filled before any save data is loaded. ScriptUpdate starts last, after the
    /// mode-specific script or save is in place.
    /// </summary>
    IEnumerator Start()
    {
        // なっているBGMを全て止める.
        SoundManager.Instance.StopAllBGM();
        //待ち時間を担当するオブジェクトを探してくる.
        var components = FindObjectsOfType<Component>();
        // FindObjectsOfType only returns components that are active at this moment, so wait
        // objects created later are never polled. A component implementing both interfaces lands
        // in both arrays.
        forceWaitObjects = components.Select(c => c as IForceWait).Where(i => (i != null)).ToArray();
        skippableWaitObjects = components.Select(c => c as ISkippableWait).Where(i => (i != null)).ToArray();
        scrollMenu.SetItemChangedAction(OnScrollMenuChange);


        //コンフィグデータに応じてUIを変更する.
        ApplyConfigData();

        messageWaitIcon.SetActive(false);
        ShowUICanvas();
        autoAnime.SetActive(false);
        skipAnime.SetActive(false);
        movieScriptWindow.gameObject.SetActive(false);

        {
            // 置き換えスプライトをDictionaryに展開する.
            var decalSettings = ResourceManager.GetAllDecalSpriteSettings();
            foreach (DecalSpriteSetting setting in decalSettings)
            {
                foreach (string decalSpriteName in setting.decalSpriteNames)
                {
                    // A decal name listed twice, in one setting or across settings, makes Add
                    // throw, and Start stops before the scenario loop begins.
                    resourcedDecalSpriteDictionary.Add(decalSpriteName, setting.baseSpriteName);
                }
            }

            // A separate copy, so that SetDecalSprite and Load never alter the resource baseline.
            decalSpriteDictionary = new Dictionary<string, string>(resourcedDecalSpriteDictionary);
            yield return null;
        }

        FlagManager.Instance.InitializeLocalData();

        // 各モードに沿ったセーブデータを呼び出す.
        if (StateManager.Instance.mode == StateManager.MODE.DEFAULT)
        {
            scriptController.LoadScriptData(StateManager.Instance.startScript);
        }
        else if (StateManager.Instance.mode == StateManager.MODE.LOAD)
        {            
            // No script is loaded directly in this mode. The slot chosen on the load screen is
            // passed to SaveDataManager along with this controller.
            SaveDataManager.Instance.LoadLocalData(StateManager.Instance.loadSlotId, this);
        }
        //リプレイモードならセーブとロード以外の以下の機能を制限する. 
        else if (StateManager.Instance.mode == StateManager.MODE.REPLAY)
        {
            scriptController.LoadScriptData(StateManager.Instance.replayScript);
            foreach(Button button in noNeedForReplayButtons)
            {
                button.interactable = false;
                // Dims the disabled button and removes its long-press trigger, so neither a tap
                // nor a long press reaches it in replay.
                button.targetGraphic.color = Color.white.Alpha(0.5f);
                Destroy(button.GetComponent<LongPressEventTrigger>());
            }
            // In replay the save and load pages are taken out of the scroll menu.
            // OnScrollMenuChange still null-checks the window fields separately.
            scrollMenu.RemoveItem(saveWindow.rectTransform);
            scrollMenu.RemoveItem(loadWindow.rectTransform);
        }

        // The scenario loop runs as its own coroutine for the rest of the scene.
        StartCoroutine(ScriptUpdate());
    }

    public void ApplyConfigData()
    {
        messageWindow.ApplyConfigData();
    }

    // シナリオの進行を担当.
    IEnumerator ScriptUpdate()
    {
        // Result of scriptController.Process. The loop only ends on 2.
        int ret = 0;

        // ret=1が返ってきてからリセットすると、リセットコードが何度も呼ばれてタイミング次第でシナリオ実行が止まる可能性があるので、
        // 次の予約が来たタイミングでリセットコードを実行する.
        do
        {
            // The reservations are reset at the top of every iteration. A scene change during
            // Process therefore spares only the background, sprites and animations drawn earlier
            // in that same cycle.
            reservedBackground = false;
            reservedSpriteObjects.Clear();
            reservedAnimationObjects.Clear();

            //強制待機
            isForceWait = true;
            //スキップ時に使えない待ち時間(ウェイトやムービーなど)
            isSkippableWait = true;

            messageWaitIcon.SetActive(false);

            // Quick save stays unavailable until force waits end. In replay it stays off for the
            // whole loop.
            quickSaveButton.interactable = false;

            // Polled every frame. It continues only when no IForceWait object reports a wait.
            yield return new WaitWhile(() => forceWaitObjects.Any(o => o.IsForceWait()));

            isForceWait = false;

            if (StateManager.Instance.mode != StateManager.MODE.REPLAY)
            {
                quickSaveButton.interactable = true;
                // Slot -1 is the autosave. It is rewritten after every force wait outside replay
                // and deleted when the scenario ends normally.
                SaveDataManager.Instance.SaveLocalData(-1, this);
            }

            // With skip on, this passes at once. Otherwise it holds while any skippable wait (text
            // display, timed wait, movie and so on) is active.
            yield return new WaitWhile(() => !skipToggle.isOn && skippableWaitObjects.Any(o => o.IsSkippableWait()));

            // Skip forces every skippable wait to finish and drops the input wait. The realtime
            // pause of skipWait then caps the pace; at 0.02 s that is at most about 50 steps a
            // second.
            if (skipToggle.isOn)
            {
                foreach (ISkippableWait skippableWaitObject in skippableWaitObjects)
                {
                    skippableWaitObject.OnPressNext();
                }
                waitController.isInputWait = false;
                messageWaitIcon.SetActive(false);
                yield return new WaitForSecondsRealtime(skipWait);
            }

            isSkippableWait = false;

            //オートモード中はその制限時間をまつ.
            if (autoToggle.isOn && !skipToggle.isOn)
            {
                var time = Time.time;
                // Delay from the config speed. Speed 0 gives (1-0)*2+0.5 = 2.5 s, speed 0.5 gives
                // 1.5 s, and speed 1 gives 0.5 s.
                var waitTime = (1.0f - ConfigManager.Instance.autoModeTextForwardingSpeed) * 2.0f + 0.5f;

                // Time.time is scaled, so a pause freezes this countdown. The wait also ends early
                // when auto is turned off or waitController stops reporting pending work, for
                // example after a tap.
                yield return new WaitWhile(() => autoToggle.isOn && waitController.IsEnableProcess && time + waitTime > Time.time);

                // Rechecked because a tap in the meantime cancels auto through OnBeginPress. That
                // prevents a second advance on top of the tap.
                if (autoToggle.isOn)
                {
                    OnPressNext();
                }
            }

            //wait条件が解除されたらスクリプトファイルの識別を行う.
            yield return new WaitWhile(() => waitController.IsEnableProcess);

            // The script controller runs its next step here, calling the public methods below.
            ret = scriptController.Process();
        }
        while (ret != 2);

        if (StateManager.Instance.mode != StateManager.MODE.REPLAY)
        {
            // The autosave is only removed on a normal end, so a scene left any other way keeps
            // it.
            SaveDataManager.Instance.DeleteLocalData(-1);
        }
        SoundManager.Instance.StopAllBGM();
        StateManager.Instance.mode = StateManager.MODE.DEFAULT;
        // The mode is reset first, so that the next entry into the game scene starts a fresh
        // script rather than a load or replay.
        SceneManager.LoadScene("Title", true);
    }

    /// <summary>
    /// Precedence is pause, then force wait, then skippable waits. The input wait is released only
    /// when every ISkippableWait returns true from OnPressNext. Because of &amp;= every object is
    /// still called even after one returns false.
    /// </summary>
    public void OnPressNext()
    {
        if (isPause)
        {
            EndPause();
            return;
        }

        if (isForceWait)
        {
            return;
        }

        bool isComplete = true;
        foreach (ISkippableWait skippableWaitObject in skippableWaitObjects)
        {
            isComplete &= skippableWaitObject.OnPressNext();
        }
        
        if (isComplete)
        {
            waitController.isInputWait = false;
            messageWaitIcon.SetActive(false);
        }
    }

    public void OnCompleteDisplayText()
    {
        messageWaitIcon.SetActive(true);
    }

    /// <summary>
    /// Any press turns off both auto and skip before the press is handled.
    /// </summary>
    public void OnBeginPress()
    {
        CancelToggles();
    }

    void CancelToggles()
    {
        autoToggle.isOn = false;
        skipToggle.isOn = false;
    }

    /// <summary>
    /// timeScale 0 freezes the scaled-time auto countdown and WaitForSeconds. The next tap resumes
    /// through OnPressNext.
    /// </summary>
    public void OnLongPress()
    {
        Time.timeScale = 0;
        isPause = true;
        HideUICanvas();
    }

    public void EndPause()
    {
        Time.timeScale = 1;
        isPause = false;
        ShowUICanvas();
    }

    /// <summary>
    /// A drag only opens the menu pages while the script is waiting. Time is stopped for as long as
    /// the menu is being browsed.
    /// </summary>
    public void OnBeginDrag(PointerEventData eventData)
    {
        if (!waitController.IsEnableProcess)
        {
            return;
        }

        isDragging = true;
        Time.timeScale = 0;

        scrollMenu.OnBeginDrag(eventData);
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!isDragging)
        {
            return;
        }

        scrollMenu.OnDrag(eventData);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (!isDragging)
        {
            return;
        }

        isDragging = false;

        scrollMenu.OnEndDrag(eventData);

        // Time resumes only if the drag settles on the main window. On any other page it stays at
        // 0 until OnScrollMenuChange reports item 0 or CloseMenu runs.
        if (scrollMenu.IsCurrentItem(mainWindowTransform))
        {
            Time.timeScale = 1;
        }
    }

    /// <summary>
    /// Item 0 is handled as the return to the main window: it ends a pause or restores timeScale,
    /// then reapplies the config so that edits made in the config page take effect. Every page that
    /// is not current is scrolled back to its start.
    /// </summary>
    public void OnScrollMenuChange(int id)
    {
        if (id == 0)
        {
            if (isPause)
            {
                EndPause();
            }
            else
            {
                Time.timeScale = 1;
            }
            ApplyConfigData();
        }
        if (!scrollMenu.IsCurrentItem(logWindow.rectTransform))
        {
            logWindow.ResetPosition();
        }
        if (saveWindow != null && !scrollMenu.IsCurrentItem(saveWindow.rectTransform))
        {
            saveWindow.ResetPosition();
        }
        if (loadWindow != null && !scrollMenu.IsCurrentItem(loadWindow.rectTransform))
        {
            loadWindow.ResetPosition();
        }
        if (!scrollMenu.IsCurrentItem(configWindow.rectTransform))
        {
            configWindow.ResetPosition();
        }
    }

    /// <summary>
    /// Opening the menu cancels auto and skip and stops time. CloseMenu restores timeScale to 1.
    /// </summary>
    public void OnPressMenu()
    {
        CancelToggles();
        Time.timeScale = 0;
        StartCoroutine(Utility.Show(menuCanvas, windowFadeTime));
    }

    public void CloseMenu()
    {
        Time.timeScale = 1;
        StartCoroutine(Utility.Hide(menuCanvas, windowFadeTime));
    }

    /// <summary>
    /// The menu only fades out when the scroll menu accepted the requested page.
    /// </summary>
    public void OnPressMenuItem(RectTransform item)
    {
        if (scrollMenu.SetCurrentItem(item))
        {
            StartCoroutine(Utility.Hide(menuCanvas, windowFadeTime));
        }
    }

    /// <summary>
    /// Saves are refused unless the script is waiting. Only a non-negative slot that already holds
    /// data asks before overwriting. Negative slots, such as quick save -2, are overwritten
    /// silently.
    /// </summary>
    public void OnPressSaveItem(int slotId)
    {
        if (waitController.IsEnableProcess)
        {
            if (slotId >= 0 && SaveDataManager.Instance.GetSaveData(slotId) != null)
            {
                Dialog.Current.ShowYN("データを上書きします。\nよろしいですか？",
                    () => {
                        SaveDataManager.Instance.SaveLocalData(slotId, this);
                        saveWindow.ForceUpdate();
                        loadWindow.ResetPosition();
                    }, () => {
                        saveWindow.ResetPress();
                    });
            }
            else
            {
                SaveDataManager.Instance.SaveLocalData(slotId, this);
                saveWindow.ForceUpdate();
                loadWindow.ResetPosition();
            }
        }
    }

    public void OnPressQuickSave()
    {
        CancelToggles();

        // Quick save uses slot -2 and goes through the same busy check, so it does nothing while
        // the script is idle, and then shows no balloon.
        OnPressSaveItem(-2);
        // The balloon uses the same condition as the save call above, so it pops only when a save
        // was actually attempted.
        if (waitController.IsEnableProcess) quickSavePopupBalloon.Pop();
    }

    public void OnLongPressQuickSave()
    {
        CancelToggles();

        // The long press shows the quick save slot -2. Without data in it, nothing appears.
        var saveData = SaveDataManager.Instance.GetSaveData(-2);
        if (saveData == null) return;

        // Two lines: the save time as year/month/day and hour:minute, without zero-padding month,
        // day or hour, then the saved message.
        quickSaveDescriptionText.text = string.Format("{0}\n{1}",
            saveData.date.ToString("yyyy/M/d H:mm"), saveData.message);

        quickSaveDescriptionBalloon.Show();
    }

    public void OnEndLongPressQuickSave()
    {
        quickSaveDescriptionBalloon.Hide();
    }

    /// <summary>
    /// Loading reloads the GameMain scene in LOAD mode with the slot id, which Start then picks up.
    /// Non-negative slots ask first, quick load does not, and an empty slot just resets the pressed
    /// state.
    /// </summary>
    public void OnPressLoadItem(int slotId)
    {
        if (SaveDataManager.Instance.GetSaveData(slotId) != null)
        {
            if (slotId >= 0)
            {
                Dialog.Current.ShowYN("データをロードします。\nよろしいですか？",
                () => {
                    StateManager.Instance.mode = StateManager.MODE.LOAD;
                    StateManager.Instance.loadSlotId = slotId;
                    SceneManager.LoadScene("GameMain", true);
                }, () => {
                    loadWindow.ForceUpdate();
                });
            }
            else
            {
                StateManager.Instance.mode = StateManager.MODE.LOAD;
                StateManager.Instance.loadSlotId = slotId;
                SceneManager.LoadScene("GameMain", true);
            }
        }
        else
        {
            loadWindow.ResetPress();
        }
    }

    public void OnPressQuickLoad()
    {
        CancelToggles();

        OnPressLoadItem(-2);
    }

    /// <summary>
    /// A long press on a slot that holds data offers to delete it. Both save and load pages
    /// refresh, since they list the same slots.
    /// </summary>
    public void OnLongPressSaveItem(int slotId)
    {
        if (SaveDataManager.Instance.GetSaveData(slotId) != null)
        {
            Dialog.Current.ShowYN("データを削除します。\nよろしいですか？",
                () => {
                    SaveDataManager.Instance.DeleteLocalData(slotId);
                    saveWindow.ForceUpdate();
                    loadWindow.ForceUpdate();
                }, () => {
                    saveWindow.ResetPress();
                    loadWindow.ResetPress();
                });
        }
        else
        {
            saveWindow.ResetPress();
            loadWindow.ResetPress();
        }
    }

    /// <summary>
    /// Turning auto on outside the skippable phase advances at once. Inside that phase,
    /// ScriptUpdate's auto branch handles it after the phase ends.
    /// </summary>
    public void OnChangeAuto(bool isOn)
    {
        messageWindow.isAuto = isOn;

        if (isOn && !isSkippableWait)
        {
            OnPressNext();
        }
        autoAnime.SetActive(isOn);
    }

    /// <summary>
    /// Turning skip on also releases the current input wait, so skipping starts from the message
    /// being shown.
    /// </summary>
    public void OnChangeSkip(bool isOn)
    {
        if (isOn)
        {
            OnPressNext();
        }
        skipAnime.SetActive(isOn);
    }

    public void OnPressTitle()
    {
        Dialog.Current.ShowYN("タイトル画面に戻ります。\nよろしいですか？",
            () => {
                SceneManager.LoadScene("Title");
            }, null);
    }

    public void ShowUICanvas()
    {
        if (uiCanvasCoroutine != null)
        {
            StopCoroutine(uiCanvasCoroutine);
        }
        uiCanvasCoroutine = StartCoroutine(Utility.Show(uiCanvasGroup, windowFadeTime));
    }

    public void HideUICanvas()
    {
        if (uiCanvasCoroutine != null)
        {
            StopCoroutine(uiCanvasCoroutine);
        }
        uiCanvasCoroutine = StartCoroutine(Utility.Hide(uiCanvasGroup, windowFadeTime));
    }

    public void ShowMessageCanvas()
    {
        isMessageHide = false;
        if (messageCanvasCoroutine != null)
        {
            StopCoroutine(messageCanvasCoroutine);
        }
        messageCanvasCoroutine = StartCoroutine(Utility.Show(messageCanvasGroup, windowFadeTime));
    }

    /// <summary>
    /// The message text is only cleared when requested, through the callback passed to
    /// Utility.Hide, not at the moment the fade starts.
    /// </summary>
    public void HideMessageCanvas(bool clearMessage = false)
    {
        isMessageHide = true;
        if (messageCanvasCoroutine != null)
        {
            StopCoroutine(messageCanvasCoroutine);
        }
        messageCanvasCoroutine = StartCoroutine(Utility.Hide(messageCanvasGroup, windowFadeTime, true, () => {
            if (clearMessage)
            {
                ClearMessage();
            }
        }));
    }

    public void ShowFooterMenuCanvas()
    {
        if (footerMenuCanvasCoroutine != null)
        {
            StopCoroutine(footerMenuCanvasCoroutine);
        }
        footerMenuCanvasCoroutine = StartCoroutine(Utility.Show(footerMenuCanvasGroup, windowFadeTime));
    }

    public void HideFooterMenuCanvas()
    {
        if (footerMenuCanvasCoroutine != null)
        {
            StopCoroutine(footerMenuCanvasCoroutine);
        }
        footerMenuCanvasCoroutine = StartCoroutine(Utility.Hide(footerMenuCanvasGroup, windowFadeTime));
    }

    //ScriptFileが切り替わったタイミングで更新チェック(ムービー用)
    public void OnScriptChange()
    {
        if (isMovieScript)
        {
            isMovieScript = false;
            movieScriptWindow.gameObject.SetActive(false);
            ShowFooterMenuCanvas();

            if (stopSoundWhenMovieScript)
            {
                SoundManager.Instance.StopAllBGM();
            }
        }
    }

    //=====ScriptController=====
    //SetMessage 
    public void SetMessage(string name, string message, string scriptName, int messageId)
    {
        if (isMessageHide)
        {
            ShowMessageCanvas();
        }

        var isAlreadyRead = FlagManager.Instance.IsAlreadyRead(scriptName, messageId);

        if (!isAlreadyRead)
        {
            FlagManager.Instance.AddAlreadyRead(scriptName, messageId);

            if (skipToggle.isOn && !autoToggle.isOn)
            {
                skipToggle.isOn = false;
            }
        }

        var messageData = new MessageData();
        messageData.name = name;
        messageData.message = message.ApplyRules();
        messageData.alreadyRead = isAlreadyRead;

        messageWindow.SetMessage(messageData);
        logWindow.AddLog(messageData);

        WaitForInput();
    }

    /// <summary>
    /// Same read tracking as SetMessage, but the text is appended to the current message and log
    /// entry, with no speaker name.
    /// </summary>
    public void AddMessage(string message, string scriptName, int messageId)
    {
        if (isMessageHide)
        {
            ShowMessageCanvas();
        }

        var isAlreadyRead = FlagManager.Instance.IsAlreadyRead(scriptName, messageId);

        if (!isAlreadyRead)
        {
            FlagManager.Instance.AddAlreadyRead(scriptName, messageId);

            if (skipToggle.isOn && !autoToggle.isOn)
            {
                skipToggle.isOn = false;
            }
        }

        message = message.ApplyRules();

        messageWindow.AddMessage(message);
        logWindow.AddLogMessage(message);

        WaitForInput();
    }

    public void ClearMessage()
    {
        messageWindow.ClearMessage();
    }

    public void StartShakingOfWindow(int speed, int level, int attenuation, int vector, int repetition)
    {
        var shakeObject = messageWindow.shakeObject;
        if (shakeObject != null)
        {
            shakeObject.StartShake(speed, level, attenuation, vector, repetition);
        }
    }

    public void TerminateShakingOfWindow(int count)
    {
        var shakeObject = messageWindow.shakeObject;
        if (shakeObject != null)
        {
            shakeObject.TerminateShake(count);
        }
    }

    public void SpringText(int magnification, int count)
    {
        messageWindow.SpringText(magnification, count);
    }

    //DrawSprite
    public void DrawSprite(int id, string sprite, int positionX, int positionY, int positionZ, int originPositionX, int originPositionY, int angle, int transparency, int priority, int count)
    {
        SpriteObject obj;
        if (spriteObjectDictionary.TryGetValue(id, out obj))
        {
            obj.FadeSprite(count);
            spriteObjectDictionary.Remove(id);
        }

        obj = spriteObjects.FirstOrDefault(d => !d.IsEnable);
        if (obj != null)
        {
            obj.SetSprite(decalSpriteDictionary, sprite, positionX, positionY, positionZ, originPositionX, originPositionY, angle, transparency, priority, count);
            spriteObjectDictionary.Add(id, obj);            
            reservedSpriteObjects.Add(obj);
        }
    }

    //MoveSprite
    public void MoveSprite(int id, int positionX, int positionY, int positionZ, int angle, int transparency, int styleOfMovements, int styleOfRotating, int count)
    {
        SpriteObject obj;
        if (spriteObjectDictionary.TryGetValue(id, out obj))
        {
            obj.MoveSprite(positionX, positionY, positionZ, angle, transparency, styleOfMovements, styleOfRotating, count);
        }
    }

    //FadeSprite
    public void FadeSprite(int id, int count)
    {
        SpriteObject obj;
        if (spriteObjectDictionary.TryGetValue(id, out obj))
        {
            obj.FadeSprite(count);
            spriteObjectDictionary.Remove(id);
        }
    }

    /// <summary>
    /// Inclusive range: 3 to 5 fades ids 3, 4 and 5. A start above the end does nothing, and
    /// unmapped ids are skipped by FadeSprite.
    /// </summary>
    public void FadeSpriteRange(int startId, int endId, int count)
    {
        for (int id=startId; id<=endId; id++)
        {
            FadeSprite(id, count);
        }
    }

    //振動設定を上書き
    public void StartShakingOfSprite(int id, int speed, int level, int attenuation, int vector, int repetition)
    {
        SpriteObject obj;
        if (spriteObjectDictionary.TryGetValue(id, out obj))
        {
            //揺れる方向,強さ,周期,周期ごとの減少状態,繰り返し回数
            var shakeObject = obj.shakeObject;
            if (shakeObject != null)
            {
                shakeObject.StartShake(speed, level, attenuation, vector, repetition);
            }
        }
    }

    public void TerminateShakingOfSprite(int id, int count)
    {
        SpriteObject obj;
        if (spriteObjectDictionary.TryGetValue(id, out obj))
        {
            var shakeObject = obj.shakeObject;
            if (shakeObject != null)
            {
                shakeObject.TerminateShake(count);
            }
        }
    }

    //置き換えSpriteのBaseSpriteを変更
    public void SetDecalSprite(string decalSprite, string baseSprite)
    {
        decalSpriteDictionary.Remove(decalSprite);
        decalSpriteDictionary.Add(decalSprite, baseSprite);
    }
    
    //DrawBG
    public void DrawBG(string bg, int count)
    {
        background.DrawBG(bg, count);
        reservedBackground = true;
    }

    public void DrawBGWithMask(string bg, string mask, int styleOfMasking, int count)
    {
        background.DrawBGWithMask(bg, mask, styleOfMasking, count);
        reservedBackground = true;
    }

    public void DrawBGWithLoop(string bg, int speedX, int speedY, int count)
    {
        background.DrawBGWithLoop(bg, speedX, speedY, count);
        reservedBackground = true;
    }

    public void DrawBGWithScroll(string bg, int initialX, int initialY, int targetX, int targetY, int fadeCount, int scrollCount)
    {
        background.DrawBGWithScroll(bg, initialX, initialY, targetX, targetY, fadeCount, scrollCount);
        reservedBackground = true;
    }

    //FadeBG
    public void FadeBG(int count)
    {
        background.FadeBG(count);
    }

    public void FadeBGWithMask(string mask, int styleOfMasking, int count)
    {
        background.FadeBGWithMask(mask, styleOfMasking, count);
    }
    
    //StartShakingOfBG
    public void StartShakingOfBG(int speed, int level, int attenuation, int vector, int repetition)
    {
        var shakeObject = background.shakeObject;
        if (shakeObject != null)
        {
            shakeObject.StartShake(speed, level, attenuation, vector, repetition);
        }
    }

    //TerminateShakingOfBG
    public void TerminateShakingOfBG(int count)
    {
        var shakeObject = background.shakeObject;
        if (shakeObject != null)
        {
            shakeObject.TerminateShake(count);
        }
    }

    //DrawScene
    public void DrawScene(string bg, int count)
    {
        ChangeScene(count);

        DrawBG(bg, 0);
        spriteCanvas.ChangeSpriteCanvas(count);
        HideMessageCanvas(true);
    }

    public void DrawSceneWithMask(string bg, string mask, int styleOfMasking, int styleOfProgress, int count)
    {
        ChangeScene(count);

        DrawBG(bg, 0);
        spriteCanvas.ChangeSpriteCanvasWithMask(mask, styleOfMasking, count);
        HideMessageCanvas(true);
    }

    //FadeScene
    public void FadeScene(int count)
    {
        ChangeScene(count);

        spriteCanvas.ChangeSpriteCanvas(count);
        HideMessageCanvas(true);
    }

    public void FadeSceneWithMask(string mask, int styleOfMasking, int styleOfProgress, int count)
    {
        ChangeScene(count);

        spriteCanvas.ChangeSpriteCanvasWithMask(mask, styleOfMasking, count);
        HideMessageCanvas(true);
    }

    //StartShakingOfScene
    public void StartShakingOfScene(int speed, int level, int attenuation, int vector, int repetition)
    {
        var shakeObject = spriteCanvas.shakeObject;
        if (shakeObject != null)
        {
            shakeObject.StartShake(speed, level, attenuation, vector, repetition);
        }
    }

    //TerminateShakingOfScene
    public void TerminateShakingOfScene(int count)
    {
        var shakeObject = spriteCanvas.shakeObject;
        if (shakeObject != null)
        {
            shakeObject.TerminateShake(count);
        }
    }

    //シーン切替に伴ったリセット
    void ChangeScene(int count)
    {
        //使われていない画像・背景を削除.
        ReleaseObjects();
    }
    
    //DrawAnimation
    public void DrawAnimation(int id, string animationName, int positionX, int positionY, int positionZ, int angle, bool invert, int count)
    {
        AnimationObject obj;
        if (!animationObjectDictionary.TryGetValue(id, out obj))
        {
            // If no slot is free, the id is not stored and the draw does nothing.
            obj = animationObjects.FirstOrDefault(d => !d.IsEnable);
            if (obj != null) animationObjectDictionary.Add(id, obj);
        }

        if (obj != null)
        {
            obj.Initialize(animationName, positionX, positionY, positionZ, angle, invert, count);
            reservedAnimationObjects.Add(obj);
        }
    }

    //DeleteAnimation
    public void DeleteAnimation(int id)
    {
        // The object is cleared and the id unmapped. An unknown id is ignored.
        AnimationObject obj;
        if (animationObjectDictionary.TryGetValue(id, out obj))
        {
            obj.ClearObject();
            animationObjectDictionary.Remove(id);
        }
    }

    //DrawFilm
    public void DrawFilm(int red, int green, int blue, int alpha, int count)
    {
        // Counts are milliseconds, so 500 becomes 0.5 s. The byte casts keep only the low 8 bits,
        // so 256 becomes 0.
        film.DrawFilm(new Color32((byte)red, (byte)green, (byte)blue, (byte)alpha), count / 1000.0f);
    }

    //FadeFilm
    public void FadeFilm(int count)
    {
        film.FadeFilm(count / 1000.0f);
    }

    // Blackout
    public void Blackout(int count)
    {
        film.Blackout(count / 1000.0f);
    }

    // Whiteout
    public void Whiteout(int count)
    {
        film.Whiteout(count / 1000.0f);
    }

    //EnlargeScreen
    public void EnlargeScreen(int x, int y, int magnification, int count)
    {
        spriteCanvas.EnlargeScreen(x, y, magnification, count);
    }

    //ResetScreen
    public void ResetScreen(int count)
    {
        spriteCanvas.ResetScreen(count);
    }

    //PlayBGM
    public void PlayBGM(int channel, string bgm, int volume, int count)
    {
        SoundManager.Instance.PlayBGM(channel, bgm, volume, count);
    }

    public void StopBGM(int channel)
    {
        SoundManager.Instance.StopBGM(channel);
    }

    public void StopAllBGM()
    {
        SoundManager.Instance.StopAllBGM();
    }

    //FadeOutBGM
    public void FadeOutBGM(int channel, int count)
    {
        SoundManager.Instance.FadeOutBGM(channel, count);
    }

    //ChangeVolumeOfBGM
    public void ChangeVolumeOfBGM(int channel, int volume, int count)
    {
        SoundManager.Instance.ChangeVolumeOfBGM(channel, volume, count);
    }

    //PlayMovie
    public void PlayMovie(string movie, bool skippable)
    {
        CancelToggles();
        // Unity's handheld movie player plays the name with ".mp4" appended. A skippable movie
        // stops on input; otherwise the controls are hidden.
        Handheld.PlayFullScreenMovie(movie + ".mp4", Color.black, skippable ? FullScreenMovieControlMode.CancelOnInput : FullScreenMovieControlMode.Hidden);
    }

    //StartMovieScript
    public void StartMovieScript(bool skippable, int fadeCount, bool stopSound)
    {
        // Listeners are replaced on each start, so only the latest settings react. A click does
        // nothing unless skippable. After the first skip the listeners are removed, so repeated
        // taps start no second skip.
        CancelToggles();
        isMovieScript = true;
        movieScriptWindow.gameObject.SetActive(true);
        HideFooterMenuCanvas();

        stopSoundWhenMovieScript = stopSound;
        if (stopSoundWhenMovieScript)
        {
            SoundManager.Instance.StopAllBGM();
        }

        movieScriptWindow.onClick.RemoveAllListeners();
        movieScriptWindow.onClick.AddListener(() => {
            if (skippable)
            {
                StartCoroutine(SkipMovieScriptCoroutine(fadeCount));
                movieScriptWindow.onClick.RemoveAllListeners();
            }
        });
    }

    /// <summary>
    /// The scene fade runs for fadeCount milliseconds in scaled time, then the script controller
    /// skips the movie script.
    /// </summary>
    IEnumerator SkipMovieScriptCoroutine(int fadeCount)
    {
        FadeScene(fadeCount);
        yield return new WaitForSeconds(fadeCount / 1000.0f);
        scriptController.SkipScript();
    }

    //SetWait
    public void SetWait(int count, bool skippable)
    {
        // Milliseconds to seconds: 1500 becomes 1.5 s before choosing the skippable or forced
        // wait.
        SetWait(count / 1000.0f, skippable);
    }

    public void SetWait(float count, bool skippable)
    {
        if (skippable)
        {
            waitController.SetSkippableWait(count);
        }
        else
        {
            waitController.SetForceWait(count);
        }
    }

    //WaitForInput
    public void WaitForInput()
    {
        waitController.isInputWait = true;
    }

    //WaitToFinishSEPlaying
    public void WaitToFinishSEPlaying(int channel)
    {
        waitController.SetSePlayingWait(channel);
    }

    //ShowSelect
    public void ShowSelect()
    {
        // The select wait holds the script until a choice is made. A click while the message
        // window still reports a skippable wait only advances the text. Otherwise the items are
        // cleared, the script receives the id and the wait ends.
        waitController.isSelectWait = true;
        selectWindow.ShowSelect((id) => {
            if (messageWindow.IsSkippableWait())
            {
                OnPressNext();
            }
            else
            {
                ClearSelectItem();
                scriptController.OnPressSelectItem(id);
                waitController.isSelectWait = false;
            }
        });
        // The autosave is written with the select open, outside replay.
        if (StateManager.Instance.mode != StateManager.MODE.REPLAY)
        {
            SaveDataManager.Instance.SaveLocalData(-1, this);
        }
    }

    public int SetSelectItem(string message)
    {
        return selectWindow.SetSelectItem(message);
    }

    public void ClearSelectItem()
    {
        selectWindow.ClearSelect();
    }

    //使われていない画像・背景を削除.
    void ReleaseObjects()
    {
        // Objects drawn in this cycle survive, but both id maps are emptied. Kept sprites and
        // animations can no longer be addressed by id until drawn again.
        if (!reservedBackground)
        {
            background.Release();
        }

        foreach (SpriteObject obj in spriteObjects.Where(s => !reservedSpriteObjects.Contains(s)))
        {
            obj.Release();
        }
        spriteObjectDictionary.Clear();

        foreach (AnimationObject obj in animationObjects.Where(s => !reservedAnimationObjects.Contains(s)))
        {
            obj.ClearObject();
        }
        animationObjectDictionary.Clear();

        // After releasing, Unity is asked to unload assets no longer referenced.
        Resources.UnloadUnusedAssets();
    }

    public SaveData CreateSaveData(bool useSS)
    {
        SaveData saveData = new SaveData();

        // Slot summary: current time, scene name, and the speaker and text of the current message.
        // The screenshot is only taken when requested.
        saveData.Initialize(DateTime.Now, scriptController.GetCurrentSceneName(), messageWindow.CurrentMessageData.name, messageWindow.CurrentMessageData.message, useSS ? spriteCanvas.GetScreenShot() : null);

        return saveData;
    }
    
    /// <summary>
    /// Load reads these values in exactly this order, so any change here needs the same change
    /// there. The decal table is written in full, resource entries included.
    /// </summary>
    public void Save(BinaryWriter bw)
    {
        //==ScriptController==
        scriptController.Save(bw);
        waitController.Save(bw);

        bw.Write(isMessageHide);
        //==MessageWindow==
        messageWindow.Save(bw);
        logWindow.Save(bw);

        //==BackGround==
        bw.Write(decalSpriteDictionary.Count);
        foreach (KeyValuePair<string, string> pair in decalSpriteDictionary)
        {
            bw.Write(pair.Key);
            bw.Write(pair.Value);
        }

        background.Save(bw);

        bw.Write(spriteObjectDictionary.Count);
        foreach (KeyValuePair<int, SpriteObject> pair in spriteObjectDictionary)
        {
            bw.Write(pair.Key);
            pair.Value.Save(bw);
        }

        selectWindow.Save(bw);

        film.Save(bw);

        spriteCanvas.Save(bw);
    }

    public void Load(BinaryReader br)
    {
        //==ScriptController==
        scriptController.Load(br);
        waitController.Load(br);

        // Read back in the same order as Save wrote it. The message canvas is shown only if it was
        // visible when saved.
        isMessageHide = br.ReadBoolean();

        //==MessageWindow==
        messageWindow.Load(br);
        if (!isMessageHide)
        {
            ShowMessageCanvas();
        }

        logWindow.Load(br);

        //==BackGround==
        decalSpriteDictionary.Clear();
        // The table is reset to the resource baseline, then each saved pair is replayed through
        // SetDecalSprite.
        decalSpriteDictionary = new Dictionary<string, string>(resourcedDecalSpriteDictionary);
        int n = br.ReadInt32();
        for (int i = 0; i < n; i++)
        {
            string decalSprite = br.ReadString();
            string baseSprite = br.ReadString();
            SetDecalSprite(decalSprite, baseSprite);
        }
        
        background.Load(br);

        // All sprite objects are released and the id map emptied first, so the free-object search
        // below starts from an empty pool.
        foreach (var spriteObject in spriteObjects)
        {
            spriteObject.Release();
        }
        spriteObjectDictionary.Clear();

        int spriteObjectCount = br.ReadInt32();
        for (int i = 0; i < spriteObjectCount; i++)
        {
            int id = br.ReadInt32();
            SpriteObject obj = spriteObjects.FirstOrDefault(d => !d.IsEnable);
            // If the save holds more sprites than free objects, the last pool object is loaded
            // again. The loop still reads every entry, which keeps the stream aligned for
            // selectWindow.
            if (obj == null) obj = spriteObjects.Last();
            obj.Load(br, decalSpriteDictionary);
            spriteObjectDictionary.Add(id, obj);
        }

        selectWindow.Load(br);

        film.Load(br);

        spriteCanvas.Load(br);

        // A select that was open when saved is reopened, which also writes the autosave slot -1
        // again, once the whole stage is restored.
        if (selectWindow.IsSelectWait)
        {
            ShowSelect();
        }
    }
}
