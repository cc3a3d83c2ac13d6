/*
 * Lets the GuqinManager program be played and driven from the keyboard, with spoken feedback.
 * Static fields hold the chosen technique and hui (1 to 13, default 7), the last result text
 * spoken and a quiz flag, and the Start postfix resets all four. Each Update, the result text is
 * polled for speech; then, unless the focus system is active, keys change the selection, announce
 * state, switch mode, start the tutorial or play, or skip and exit. The PlayGuqin prefix writes
 * the selection into the manager's left-hand flags and position before the original method runs,
 * so the game judges that as the player's input. The quiz postfixes speak the prompt and whether
 * the answer was correct or wrong.
 */
using HarmonyLib;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace QuZhongJianAccessibility.Patches
{
    /// <summary>
    /// Patches the GuqinManager program (弹奏古琴 interactive guqin program).
    /// 
    /// Z = select 散音
    /// X = select 按音, C = select 泛音
    /// W = select 上滑, S = select 下滑
    /// Left/Right = hui
    /// F1 = announce current state
    /// F2 = switch to hard mode
    /// F3 = start tutorial
    /// F4 = start play
    /// Esc or Backspace = skip timeline, or exit back to menu
    /// </summary>
    [HarmonyPatch]
    public static class GuqinPatch
    {
        /// <summary>
        /// These statics outlive any single GuqinManager and are reset only by StartPostfix.
        /// </summary>
        static GuqinNoteType _selectedNoteType = GuqinNoteType.散音;
        static int _selectedHui = 7;
        static string _lastResultText = "";
        static bool _quizActive = false;

        /// <summary>
        /// Indexed by the enum's int value. An index beyond the array falls back to the enum name
        /// in SelectNoteType and AnnounceState, while quiz prompts also skip empty entries.
        /// </summary>
        static readonly string[] _noteTypeNames = {
            "", "按音", "泛音", "散音", "上滑", "下滑"
        };

        // ═══════ GuqinManager.PlayGuqin ═══════

        [HarmonyPatch(typeof(GuqinManager), "PlayGuqin")]
        [HarmonyPrefix]
        public static void PlayGuqinPrefix(GuqinManager __instance)
        {
            // Returning here leaves the flags as they were. The prefix returns void, so the
            // original PlayGuqin always runs afterwards.
            if (!__instance.active) return;
            if (!__instance.guqinPic.activeInHierarchy) return;

            // All flags are cleared first so an earlier technique cannot carry over. 散音 is the
            // case where all stay false and the swipe stays Left.
            __instance.leftHandSlided = false;
            __instance.leftHandPressing = false;
            __instance.leftHandPressedAndReleased = false;
            __instance.currSwipeDir = SwipeDir.Left;

            // The hand position is set before the technique flags. For 散音 it is left unchanged.
            SetHuiPosition(__instance);

            // 设置控制标志
            switch (_selectedNoteType)
            {
                // Each technique sets its own flags: 按音 sets pressing, 泛音 sets
                // pressed-and-released, and the two slides set slided plus Up or Down.
                case GuqinNoteType.按音:
                    __instance.leftHandPressing = true;
                    break;
                case GuqinNoteType.泛音:
                    __instance.leftHandPressedAndReleased = true;
                    break;
                case GuqinNoteType.上滑:
                    __instance.leftHandSlided = true;
                    __instance.currSwipeDir = SwipeDir.Up;
                    break;
                case GuqinNoteType.下滑:
                    __instance.leftHandSlided = true;
                    __instance.currSwipeDir = SwipeDir.Down;
                    break;
                // 散音: 不设置任何控制标志
            }

            DebugLogger.Log($"Guqin Prefix: technique={_selectedNoteType}, hui={_selectedHui}, " +
                $"slided={__instance.leftHandSlided}, pressing={__instance.leftHandPressing}, " +
                $"released={__instance.leftHandPressedAndReleased}, swipe={__instance.currSwipeDir}, " +
                $"pos={__instance.currLeftHandPos}");
        }

        // ═══════ GuqinManager.Update ═══════

        [HarmonyPatch(typeof(GuqinManager), "Update")]
        [HarmonyPostfix]
        public static void UpdatePostfix(GuqinManager __instance)
        {
            // Polling comes before the focus check, so result text is still spoken while the focus
            // system has the keys.
            PollResultText(__instance);

            // While focus is active, none of the guqin keys below are handled.
            if (Plugin.Focus.IsActive) return;

            // Z/X/C/W/S = technique
            if (Input.GetKeyDown(KeyCode.Z))
                SelectNoteType(GuqinNoteType.散音);
            else if (Input.GetKeyDown(KeyCode.X))
                SelectNoteType(GuqinNoteType.按音);
            else if (Input.GetKeyDown(KeyCode.C))
                SelectNoteType(GuqinNoteType.泛音);
            else if (Input.GetKeyDown(KeyCode.W))
                SelectNoteType(GuqinNoteType.上滑);
            else if (Input.GetKeyDown(KeyCode.S))
                SelectNoteType(GuqinNoteType.下滑);

            // Left/Right = hui
            if (_selectedNoteType != GuqinNoteType.散音)
            {
                // Clamped at both ends: Left at hui 1 stays at 1 and speaks "第1徽" again, and Right
                // at 13 does the same at 13.
                if (Input.GetKeyDown(KeyCode.LeftArrow))
                {
                    _selectedHui = Mathf.Max(1, _selectedHui - 1);
                    TolkBridge.Speak($"第{_selectedHui}徽");
                }
                else if (Input.GetKeyDown(KeyCode.RightArrow))
                {
                    _selectedHui = Mathf.Min(13, _selectedHui + 1);
                    TolkBridge.Speak($"第{_selectedHui}徽");
                }
            }

            // F1 = announce state
            if (Input.GetKeyDown(KeyCode.F1))
                AnnounceState(__instance);

            // F2 = switch to hard mode
            if (Input.GetKeyDown(KeyCode.F2))
                SwitchToHardMode(__instance);

            // F3 = tutorial, F4 = play
            if (Input.GetKeyDown(KeyCode.F3))
            {
                // F3 and F4 are checked separately, so both can fire in the same frame.
                __instance.StartTutorial();
                TolkBridge.Speak("开始教程");
            }
            if (Input.GetKeyDown(KeyCode.F4))
            {
                __instance.StartPlay();
                TolkBridge.Speak("开始演奏");
            }

            // Esc/Backspace = skip or exit
            if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Backspace))
            {
                // Escape first closes a playing timeline. Only when none is playing does it exit
                // to the menu.
                if (__instance.currDirector != null &&
                    __instance.currDirector.state == UnityEngine.Playables.PlayState.Playing)
                {
                    __instance.CloseTimeline();
                    TolkBridge.Speak("跳过");
                }
                else
                {
                    ExitGuqin(__instance);
                }
            }
        }

        // ═══════ HandleGuqinQuiz ═══════

        [HarmonyPatch(typeof(GuqinManager), "HandleGuqinQuiz")]
        [HarmonyPostfix]
        public static void HandleGuqinQuizPostfix(
            List<GuqinNoteType> noteType, List<int> chordNum, List<int> hui)
        {
            // Sets the flag that lets wrong answers be spoken. E.g. types naming 按音 and 泛音, chord
            // [3] and hui [7] give "请弹奏：按音或泛音 第3弦 第7徽".
            _quizActive = true;

            var prompt = "请弹奏：";
            if (noteType != null && noteType.Count > 0)
            {
                var names = new List<string>();
                foreach (var nt in noteType)
                {
                    int idx = (int)nt;
                    if (idx >= 0 && idx < _noteTypeNames.Length && !string.IsNullOrEmpty(_noteTypeNames[idx]))
                        names.Add(_noteTypeNames[idx]);
                }
                if (names.Count > 0)
                    prompt += string.Join("或", names.ToArray());
            }
            // A -1 anywhere in the list drops the whole string part, e.g. [3, -1] adds nothing.
            if (chordNum != null && chordNum.Count > 0 && !chordNum.Contains(-1))
            {
                prompt += " 第" + string.Join("或", chordNum.ConvertAll(n => n.ToString()).ToArray()) + "弦";
            }
            if (hui != null && hui.Count > 0 && !hui.Contains(-1))
            {
                prompt += " 第" + string.Join("或", hui.ConvertAll(n => n.ToString()).ToArray()) + "徽";
            }

            DebugLogger.LogAlways("Guqin quiz: " + prompt);
            TolkBridge.Speak(prompt);
        }

        // ═══════ HandleQuizCorrect ═══════

        [HarmonyPatch(typeof(GuqinManager), "HandleQuizCorrect")]
        [HarmonyPostfix]
        public static void HandleQuizCorrectPostfix()
        {
            // Clearing the flag silences any HandleQuizWrong calls until the next quiz prompt.
            _quizActive = false;
            TolkBridge.Speak("正确");
        }

        // ═══════ HandleQuizWrong ═══════

        [HarmonyPatch(typeof(GuqinManager), "HandleQuizWrong")]
        [HarmonyPostfix]
        public static void HandleQuizWrongPostfix()
        {
            if (!_quizActive) return;
            // Wrong answers are spoken only while a quiz prompt is open.
            TolkBridge.Speak("错误");
        }

        // ═══════ GuqinManager.Start ═══════

        [HarmonyPatch(typeof(GuqinManager), "Start")]
        [HarmonyPostfix]
        public static void StartPostfix()
        {
            // Restores the defaults so a new guqin scene does not inherit the previous selection
            // or the last result text.
            _selectedNoteType = GuqinNoteType.散音;
            _selectedHui = 7;
            _lastResultText = "";
            _quizActive = false;
            DebugLogger.LogAlways("Guqin scene started");
            TolkBridge.Speak("古琴");
        }

        // ═══════ Helpers ═══════

        static void SelectNoteType(GuqinNoteType noteType)
        {
            _selectedNoteType = noteType;
            int idx = (int)noteType;
            // A value past the array falls back to its enum name. An in-range empty slot, such as
            // index 0, speaks "".
            string name = (idx >= 0 && idx < _noteTypeNames.Length) ? _noteTypeNames[idx] : noteType.ToString();
            TolkBridge.Speak(name);
            DebugLogger.Log($"Guqin technique: {noteType}");
        }

        static void SetHuiPosition(GuqinManager mgr)
        {
            // 散音 needs no hand position. An empty huiKeys list also leaves the position unchanged.
            if (_selectedNoteType == GuqinNoteType.散音) return;
            if (mgr.huiKeys == null || mgr.huiKeys.Count == 0) return;

            foreach (var key in mgr.huiKeys)
            {
                // The first key whose hui equals the selection wins.
                if (key != null && key.hui == _selectedHui)
                {
                    mgr.currLeftHandPos = key.transform.position;
                    return;
                }
            }
            // If no key has the selected hui, e.g. 13 when none is labelled 13, the hand goes to
            // the first key in the list.
            if (mgr.huiKeys.Count > 0 && mgr.huiKeys[0] != null)
            {
                mgr.currLeftHandPos = mgr.huiKeys[0].transform.position;
            }
        }

        // ── Polling ──

        static void PollResultText(GuqinManager mgr)
        {
            if (mgr.resultText == null) return;
            string text = mgr.resultText.text;
            if (string.IsNullOrEmpty(text)) return;
            // Only a change is spoken. Empty text does not update _lastResultText, so text A, then
            // empty, then A again is not spoken a second time.
            if (text == _lastResultText) return;
            _lastResultText = text;
            DebugLogger.Log($"Guqin result: {text}");
            TolkBridge.Speak(text);
        }

        static void ExitGuqin(GuqinManager mgr)
        {
            // Uses the switch component's own exit when one exists in the scene. Otherwise it
            // loads the "Adjust" scene directly. "返回菜单" is spoken either way.
            var easySwitch = Object.FindObjectOfType<GuqinEasyHardSwitch>();
            if (easySwitch != null)
            {
                easySwitch.OnExitToMenu();
                DebugLogger.Log("Guqin: exiting via GuqinEasyHardSwitch.OnExitToMenu()");
            }
            else
            {
                DebugLogger.Log("Guqin: GuqinEasyHardSwitch not found, loading Adjust directly");
                SceneManager.LoadScene("Adjust");
            }
            TolkBridge.Speak("返回菜单");
        }

        static void AnnounceState(GuqinManager mgr)
        {
            int idx = (int)_selectedNoteType;
            string s = (idx >= 0 && idx < _noteTypeNames.Length) ? _noteTypeNames[idx] : _selectedNoteType.ToString();
            if (_selectedNoteType != GuqinNoteType.散音)
            {
                s += $" 第{_selectedHui}徽";
            }
            // The mode is judged only by whether GuqinEasyManager.Instance is set.
            if (GuqinEasyManager.Instance != null)
                s += " 简单模式";
            else
                s += " 困难模式";

            // "答题中" is based on the manager's required-note list, not on _quizActive.
            if (mgr.currRequiredNoteType != null && mgr.currRequiredNoteType.Count > 0)
            {
                s += " 答题中";
            }
            TolkBridge.Speak(s);
        }

        static void SwitchToHardMode(GuqinManager mgr)
        {
            var easyMgr = GuqinEasyManager.Instance;
            if (easyMgr != null)
            {
                // Deactivates the easy manager's GameObject. None of the keys here turn it back
                // on.
                easyMgr.gameObject.SetActive(false);
                TolkBridge.Speak("困难模式");
            }
            else
            {
                TolkBridge.Speak("无法切换模式");
            }
        }
    }
}
