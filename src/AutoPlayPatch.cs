/*
 * Plays fights automatically once toggled with Alt+Backslash, by watching the game's boss clips
 * each physics step and raising the input events a player's touch would raise. Update handles the
 * toggle. FixedUpdate reads private track and clip fields through reflection that is looked up
 * once, then passes each boss clip to ProcessClip. ProcessClip acts by click type: taps, slides
 * and long-press starts inside the window from the note start to its late-perfect limit,
 * long-press releases the same way at the note end, and musou segments by writing a perfect result
 * directly. Two id sets keep each press and release to a single firing, and Start clears them for
 * a new fight.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using HedgehogTeam.EasyTouch;
using UnityEngine;

namespace QuZhongJianAccessibility.Patches
{
    [HarmonyPatch(typeof(GameFight))]
    public static class AutoPlayPatch
    {
        /// <summary>
        /// Off by default; Start does not reset it, so it stays on across fights until toggled
        /// again.
        /// </summary>
        private static bool _enabled = false;
        /// <summary>
        /// Attack ids whose press was already sent; keyed by attack.Id, so clips sharing an id are
        /// pressed once between them.
        /// </summary>
        private static readonly HashSet<int> _handledClips = new HashSet<int>();
        /// <summary>
        /// Long-press attack ids whose release was already sent, tracked apart from the press so
        /// both can fire for one attack.
        /// </summary>
        private static readonly HashSet<int> _longEndHandled = new HashSet<int>();

        // Cached reflection
        private static FieldInfo _logicBaseDicField;     // LogicManager.logicBaseDic (Dictionary<int, LogicBase>)
        /// <summary>
        /// Any field not found stays null; the ?. reads below then yield null, so that track or
        /// clip is skipped or its value defaults to 0.
        /// </summary>
        private static FieldInfo _clipDataBasesField;    // LogicTrack.clipDataBases (List<LogicClip>)
        private static FieldInfo _curTimeField;          // LogicBossClip.curTime
        private static FieldInfo _timeNeedField;         // LogicBossClip.timeNeed
        private static FieldInfo _adjustDelayField;      // LogicBossTrack.adjustDelay
        private static FieldInfo _longAtkEndedField;     // LogicBossClip.longAtkEnded
        /// <summary>
        /// Set after the first lookup whether or not every field was found, so lookups are never
        /// retried.
        /// </summary>
        private static bool _reflectionReady = false;

        private static void InitReflection()
        {
            if (_reflectionReady) return;

            _logicBaseDicField = typeof(LogicManager).GetField("logicBaseDic", BindingFlags.NonPublic | BindingFlags.Instance);
            _clipDataBasesField = typeof(LogicTrack).GetField("clipDataBases", BindingFlags.Public | BindingFlags.Instance);
            _curTimeField = typeof(LogicBossClip).GetField("curTime", BindingFlags.NonPublic | BindingFlags.Instance);
            _timeNeedField = typeof(LogicBossClip).GetField("timeNeed", BindingFlags.NonPublic | BindingFlags.Instance);
            _adjustDelayField = typeof(LogicBossTrack).GetField("adjustDelay", BindingFlags.Public | BindingFlags.Instance);
            _longAtkEndedField = typeof(LogicBossClip).GetField("longAtkEnded", BindingFlags.NonPublic | BindingFlags.Instance);

            _reflectionReady = true;
        }

        [HarmonyPatch("Update")]
        [HarmonyPostfix]
        public static void UpdatePostfix(GameFight __instance)
        {
            if (__instance.logicManager == null) return;

            // Only checked while a logicManager exists, so the toggle works only during a fight.
            if ((Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt)) && Input.GetKeyDown(KeyCode.Backslash))
            {
                _enabled = !_enabled;
                // Clearing on every toggle lets notes still ahead be handled afresh after autoplay
                // is switched back on.
                _handledClips.Clear();
                _longEndHandled.Clear();
            }
        }

        [HarmonyPatch("FixedUpdate")]
        [HarmonyPostfix]
        public static void FixedUpdatePostfix(GameFight __instance)
        {
            if (!_enabled || __instance.logicManager == null) return;

            InitReflection();

            // Only dictionary values that are LogicBossTrack instances are processed below.
            var logicBaseDic = _logicBaseDicField?.GetValue(__instance.logicManager) as Dictionary<int, LogicBase>;
            if (logicBaseDic == null) return;

            foreach (var trackPair in logicBaseDic)
            {
                var track = trackPair.Value as LogicBossTrack;
                if (track == null) continue;

                var clips = _clipDataBasesField?.GetValue(track) as List<LogicClip>;
                if (clips == null) continue;

                // Defaults to 0 when the field is missing; the cast unboxes the stored float.
                float adjustDelay = (float)(_adjustDelayField?.GetValue(track) ?? 0f);

                for (int i = 0; i < clips.Count; i++)
                {
                    var clip = clips[i] as LogicBossClip;
                    if (clip == null) continue;
                    ProcessClip(clip, track, adjustDelay);
                }
            }
        }

        private static void ProcessClip(LogicBossClip clip, LogicBossTrack track, float adjustDelay)
        {
            var attack = clip.clipDataInstance;
            if (attack == null || attack.playerConfig == null) return;
            // Clips of the Scene play type are never acted on.
            if (attack.trackPlayType == TrackPlayType.Scene) return;

            // Reads as 0 when the field is missing, which keeps every timing window below out of
            // reach for clips with a positive Start.
            float curTime = (float)(_curTimeField?.GetValue(clip) ?? 0f);
            var timeNeed = _timeNeedField?.GetValue(clip) as TimeNeed;
            if (timeNeed == null) return;

            int id = attack.Id;
            PlayerClickType clickType = attack.playerConfig.playerClickType;

            if (clickType == PlayerClickType.Click || clickType == PlayerClickType.Slide)
            {
                if (attack.clickResult == ClickResult.NoClick &&
                    !attack.prohibitClick &&
                    !_handledClips.Contains(id))
                {
                    // Example: Start 5.0, adjustDelay 0.1 and LatePerfectTime 0.08 fire the press
                    // on the first step with curTime from 5.1 to 5.18; a step that jumps past that
                    // range leaves the note unpressed.
                    float diff = curTime - attack.Start - adjustDelay;
                    if (diff >= 0f && diff <= timeNeed.LatePerfectTime)
                    {
                        _handledClips.Add(id);
                        bool isSlideCenter = (clickType == PlayerClickType.Slide);
                        Gesture gesture = new Gesture();
                        // Slide notes get a gesture starting at the origin, other taps one at
                        // (3000, 0); both go out as a FingerUp event.
                        gesture.startPosition = isSlideCenter ? Vector2.zero : new Vector2(3000f, 0f);
                        EventPool.Handle(EventID.FingerUp, gesture);
                    }
                }
            }
            else if (clickType == PlayerClickType.LongClick)
            {
                // The press of a long note uses the same start window and event as a plain tap.
                if (attack.clickResult == ClickResult.NoClick && !attack.prohibitClick && !_handledClips.Contains(id))
                {
                    float diff = curTime - attack.Start - adjustDelay;
                    if (diff >= 0f && diff <= timeNeed.LatePerfectTime)
                    {
                        _handledClips.Add(id);
                        Gesture gesture = new Gesture();
                        gesture.startPosition = new Vector2(3000f, 0f);
                        EventPool.Handle(EventID.FingerUp, gesture);
                    }
                }

                // The release is sent only after the game has judged the press LongPerfect or
                // LongGood, so it comes in a later step than the press.
                if ((attack.clickResult == ClickResult.LongPerfect || attack.clickResult == ClickResult.LongGood) &&
                    attack.longClickEndResult == ClickResult.NoClick &&
                    !_longEndHandled.Contains(id))
                {
                    // Same window as the press, measured from the note's End instead of its Start.
                    float diff = curTime - attack.End - adjustDelay;
                    if (diff >= 0f && diff <= timeNeed.LatePerfectTime)
                    {
                        _longEndHandled.Add(id);
                        EventPool.Handle(EventID.SyncFingerUp, 1f);
                    }
                }
            }
            else if (clickType == PlayerClickType.Musou)
            {
                // 必杀时段：直接注入技能触发
                if (curTime >= attack.Start && curTime <= attack.End && !_handledClips.Contains(id))
                {
                    // Musou segments fire on any step inside Start..End, with no adjustDelay
                    // applied.
                    _handledClips.Add(id);
                    // Uses the configured PerfectCount, or 1 when it is zero or negative.
                    int clickNum = attack.playerConfig.PerfectCount > 0 ? attack.playerConfig.PerfectCount : 1;
                    // The result and click count are written onto the attack before the events are
                    // raised.
                    attack.clickResult = ClickResult.LongPerfect;
                    attack.playerClickNum = clickNum;
                    EventPool.Handle(EventID.ShowMusouEff, attack);
                    EventPool.Handle(EventID.PlayerClickBoss, attack, ClickResult.LongPerfect, clickNum);
                }
            }
        }

        [HarmonyPatch("Start")]
        [HarmonyPostfix]
        public static void StartPostfix()
        {
            // A new fight starts with no clips marked handled.
            _handledClips.Clear();
            _longEndHandled.Clear();
        }
    }
}
