// Stand-in for the game's own UI windows and saved settings, as far as the plug-in's patches use
// them. Not the game's code; the game fills the private fields itself.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 0169, 0649

public enum UIWindowId { Pause = 7, Dialog = 9, Setting = 14 }

public static class PlayerprefsData
{
    public static float MusicOffset
    {
        get => PlayerPrefs.GetFloat("MusicOffset", 0f);
        set => PlayerPrefs.SetFloat("MusicOffset", value);
    }

    public static int quality
    {
        get => PlayerPrefs.GetInt("quality", 0);
        set => PlayerPrefs.SetInt("quality", value);
    }
}

public class UIWindowDialog : MonoBehaviour
{
    public int WindowId;
    public Text title, dialog;
    public TMP_Text TMP_dialog;
    public Button btn1, btn2, btn3;

    private void OnEnable() { }
    private void OnDisable() { }
}

public class UIWindowGameFinish : MonoBehaviour
{
    public Text levelName, AccuracyTitle, Accuracy, PerfectCountTitle, PerfectCount, GoodCountTitle, GoodCount,
        BadTitle, Bad, BatterCountTitle, BatterCount, returnButtonText;
    public Button returnButton, restartButton, shareButton, MemoryButton;

    public void OnShow() { }
}

public class UIWindowAdjustMusic : MonoBehaviour
{
    public float bpm, TimerValue, Offset, InitBarPos, MoveSpeed;
    public Toggle ShowToggle;
    public Button ReturnBtn;
    public Text ShowText;

    public void OnShow() { }
    public void OnHide() { }
}

public class UIWindowPause : MonoBehaviour
{
    public int WindowId;
    public Slider musicSlider, audioSlider, voSlider;
    public Toggle shockToggle;
    public Text[] qualityTexts;
    public Text calibrateVal;
    public Button returnSetting, resumeButton, restartButton, quitButton, calibrationDelayButton;

    private void OnEnable() { }
    private void OnDisable() { }
    public void SetQuality(int q) => PlayerprefsData.quality = q;
    public void AdjustDelay(float delta) => PlayerprefsData.MusicOffset += delta;
}

public class UIMsg
{
    public string Description, People, Qin, Bian;
}

public class UIWindowDataItem : MonoBehaviour
{
    public Text text;
    public Button button;
}

public class UIWindowData : MonoBehaviour
{
    public Text NameText, MusicToggleText, PeopleToggleText, QinToggleText, BianToggleText;
    public Toggle MusicToggle, PeopleToggle, QinToggle, BianToggle;
    public Button Close, PlayMusicBG, Left, Right, CloseDetail;
    public GameObject StopMusic;
    private UIWindowDataItem[] List;
    private int UnLockMaxIndex;
    private UIMsg curMessage;

    private void Awake() { }
    private void Start() { }
    private void OnDestroy() { }
    public void ShowDetailDirectly(int Index) { }
    public void ShowDetail(int Index) { }
}

public class UIWindowMemoryItem : MonoBehaviour
{
    public Text text;
    public Image Lock1;
}

public class UIWindowMemory : MonoBehaviour
{
    public Toggle ToggleThink, ToggleManga;
    public Text ToggleThinkLabel, ToggleMangaLabel;
    public Button Close;
    public GameObject memory;
    private UIWindowMemoryItem[] ThinkList, MangaList;

    private void Awake() { }
    private void OnEnable() { }
    private void OnDisable() { }
    public void PlayTimeline() => memory.SetActive(true);
    public void CloseTimeline() => memory.SetActive(false);
}
