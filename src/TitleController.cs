/*
 * Title screen: fades in the title art, hides extras until the clear flag is set, and routes the
 * menu buttons. Each sub-window is reset to its start position before its canvas is shown, and is
 * closed by hiding the canvas. Starting or loading writes the mode and slot into StateManager
 * before loading GameMain.
 */
using UnityEngine;
using UnityEngine.UI;
using Utage;

public class TitleController : MonoBehaviour {
	public Image titleImage;

	public GameObject[] noClearedHideObjects;

	public SaveWindow loadWindow;
	public CanvasGroup loadWinddowCanvas;

	public ConfigWindow configWindow;
	public CanvasGroup configWindowCanvas;

	public GalleryWindow galleryWindow;
	public CanvasGroup galleryWindowCanvas;

	public ReplayWindow replayWindow;
	public CanvasGroup replayWindowCanvas;

	public HowToPlayWindow howToPlayWindow;

	int clearFlagID = 999;

	void Start()
	{
        titleImage.canvasRenderer.SetAlpha(0);
        titleImage.CrossFadeAlpha(1f, 2f, false);

        var data = ResourceManager.LoadExData("clear_flag");
        // The flag ID comes from the first entry of the clear_flag data and replaces the default
        // of 999.
        clearFlagID = int.Parse(data[0].Trim());

        if (!FlagManager.Instance.GetGlobalFlag(clearFlagID)) {
            foreach (var obj in noClearedHideObjects) {
                obj.SetActive(false);
            }
        }


        SoundManager.Instance.PlayBGM(0, "title", 128, 0);
    }

    public void OnPressStart()
    {
        // Slot -1 sits outside the 0-based slot list. When it holds data, Yes loads it and No
        // starts in DEFAULT mode.
        if (SaveDataManager.Instance.GetSaveData(-1) != null)
        {
            Dialog.Current.ShowYN("中断データがあります。\nロードしますか？",
                 () => {
                     StateManager.Instance.mode = StateManager.MODE.LOAD;
                     StateManager.Instance.loadSlotId = -1;
                     SceneManager.LoadScene("GameMain");
                 },
                 () => {
                     StateManager.Instance.mode = StateManager.MODE.DEFAULT;
                     SceneManager.LoadScene("GameMain");
                 });
        }
        else
        {
            StateManager.Instance.mode = StateManager.MODE.DEFAULT;
            SceneManager.LoadScene("GameMain");
        }
    }

	public void OnPressLoad()
	{
		// Resetting before showing makes the list open at the most recently saved slot.
		loadWindow.ResetPosition();
		StartCoroutine(Utility.Show(loadWinddowCanvas));
	}

	public void CloseLoadWindow()
	{
		StartCoroutine(Utility.Hide(loadWinddowCanvas));
	}

	public void OnPressLoadItem(int slotId)
	{
		// Empty slots are ignored here as well as in SaveItem.
		if (SaveDataManager.Instance.GetSaveData(slotId) == null) return;
		StateManager.Instance.mode = StateManager.MODE.LOAD;
		StateManager.Instance.loadSlotId = slotId;
		SceneManager.LoadScene("GameMain", true);
	}

	public void OnLongPressLoadItem(int slotId)
	{
		if (SaveDataManager.Instance.GetSaveData(slotId) == null) return;
		Dialog.Current.ShowYN("データを削除します。\nよろしいですか？", 
		() => {
			// ForceUpdate redraws the rows so the deleted slot shows as empty, and it clears the
			// pressed tint left by the long press.
			SaveDataManager.Instance.DeleteLocalData(slotId);
			loadWindow.ForceUpdate();
		},
		null);
	}

	public void OnPressConfig()
	{
		configWindow.ResetPosition();
		StartCoroutine(Utility.Show(configWindowCanvas));
	}

	public void CloseConfigWindow()
	{
		StartCoroutine(Utility.Hide(configWindowCanvas));
	}

	public void OnPressGallery()
	{
		galleryWindow.ResetPosition();
		StartCoroutine(Utility.Show(galleryWindowCanvas));
	}

	public void CloseGalleryWindow()
	{
		StartCoroutine(Utility.Hide(galleryWindowCanvas));
	}

	public void OnPressReplay()
	{
		replayWindow.ResetPosition();
		StartCoroutine(Utility.Show(replayWindowCanvas));
	}

	public void CloseReplayWindow()
	{
		StartCoroutine(Utility.Hide(replayWindowCanvas));
	}

    public void OnPressHowToPlay()
    {
        howToPlayWindow.Show();
    }

	public void OnPressOfficialSite()
	{
		Application.OpenURL("https://game-site.example/");
	}
}
