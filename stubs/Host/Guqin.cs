// Stand-in for the game's own guqin program classes, as far as the plug-in's patches use them.
// Not the game's code.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public enum GuqinNoteType { None, 按音, 泛音, 散音, 上滑, 下滑 }

public enum SwipeDir { Left, Right, Up, Down }

public class HuiKey : MonoBehaviour
{
    public int hui;
}

public class GuqinManager : MonoBehaviour
{
    public bool active;
    public GameObject guqinPic;
    public bool leftHandSlided, leftHandPressing, leftHandPressedAndReleased;
    public SwipeDir currSwipeDir;
    public Vector3 currLeftHandPos;
    public List<HuiKey> huiKeys = new List<HuiKey>();
    public PlayableDirector currDirector;
    public Text resultText;
    public List<GuqinNoteType> currRequiredNoteType = new List<GuqinNoteType>();

    private void Start() { }
    private void Update() { }
    public void PlayGuqin() { }
    public void HandleGuqinQuiz(List<GuqinNoteType> noteType, List<int> chordNum, List<int> hui) { }
    public void HandleQuizCorrect() { }
    public void HandleQuizWrong() { }
    public void StartTutorial() { }
    public void StartPlay() { }
    public void CloseTimeline() => currDirector.state = PlayState.Paused;
}

public class GuqinEasyManager : MonoBehaviour
{
    public static GuqinEasyManager Instance;

    private void OnEnable() => Instance = this;
    private void OnDisable() => Instance = null;
}

public class GuqinEasyHardSwitch : MonoBehaviour
{
    public void OnExitToMenu() => SceneManager.LoadScene("Adjust");
}
