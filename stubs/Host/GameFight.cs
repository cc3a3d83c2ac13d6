// Stand-in for the game's own fight classes (notes, tracks, the event pool, the menu), as far as
// the plug-in's patches use them. Not the game's code; the game fills the private fields itself.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

#pragma warning disable 0169, 0649

public class GameFight : MonoBehaviour
{
    public static GameFight Single;
    public LogicManager logicManager;
    public GameResData gameRes;

    private void Awake() => Single = this;
    private void Start() { }
    private void Update() { }
    private void FixedUpdate() { }
    public GameResData GetGameRes() => gameRes;
}

public class GameResData
{
    public RatingData rating;
}

public class RatingData
{
    public string RatingContent;
    public GameResult gameResult;
}

public enum GameResult { Fail, Clear }

public class GameMenu : MonoBehaviour
{
    /// <summary>Frames the menu's own Update has run.</summary>
    public int updates;

    private void Update() => updates++;
}

public class GraphicPlayer : MonoBehaviour
{
    public void OnText(BossAttack attack) { }
}

public class BossAttack
{
    public int Id;
    public float Start, End;
    public BossConfig bossConfig = new BossConfig();
    public PlayerConfig playerConfig = new PlayerConfig();
    public TrackPlayType trackPlayType;
    public ClickResult clickResult, longClickEndResult;
    public bool prohibitClick;
    public int playerClickNum;
}

public class BossConfig
{
    public string playerText, bossText;
}

public class PlayerConfig
{
    public PlayerClickType playerClickType;
    public int actionType;
    public int PerfectCount;
}

public enum PlayerClickType { Click, Slide, LongClick, MultipleClick, Musou }
public enum TrackPlayType { Normal, Scene }
public enum ClickResult { NoClick, Perfect, Good, Miss, LongPerfect, LongGood }

public class LogicManager
{
    private Dictionary<int, LogicBase> logicBaseDic = new Dictionary<int, LogicBase>();
}

public class LogicBase { }

public class LogicTrack : LogicBase
{
    public List<LogicClip> clipDataBases = new List<LogicClip>();
}

public class LogicBossTrack : LogicTrack
{
    public float adjustDelay;
}

public class LogicClip { }

public class LogicBossClip : LogicClip
{
    public BossAttack clipDataInstance;
    private float curTime;
    private TimeNeed timeNeed;
    private bool longAtkEnded;
}

public class TimeNeed
{
    public float LatePerfectTime;
}

public enum EventID { TouchUp, SingleTap, FingerUp, SyncFingerUp, ShowMusouEff, PlayerClickBoss, PlaySound }

public static class EventPool
{
    private static readonly Dictionary<EventID, List<Action<object[]>>> _listeners = new Dictionary<EventID, List<Action<object[]>>>();

    public static void AddListener(EventID id, Action<object[]> listener)
    {
        if (!_listeners.TryGetValue(id, out var list)) _listeners[id] = list = new List<Action<object[]>>();
        list.Add(listener);
    }

    /// <summary>Hands the event to each listener registered for its id.</summary>
    public static void Handle(EventID id, params object[] args)
    {
        if (_listeners.TryGetValue(id, out var list))
            foreach (var listener in list.ToList()) listener(args);
    }
}
