/*
 * After each GameFight.Update, this turns key presses into EasyTouch gesture events sent through
 * EventPool.Handle, so the fight can be played from a keyboard. Pressing any right-set key sends
 * TouchUp with a gesture starting at x=3000. Releasing one sends SingleTap with 1f. Pressing any
 * left-set key sends TouchUp starting at (0,0). Each loop stops at its first match, so at most one
 * event of each kind goes out per frame.
 */
using HarmonyLib;
using UnityEngine;
using HedgehogTeam.EasyTouch;

namespace QuZhongJianAccessibility.Patches
{
    /// <summary>
    /// 在 GameFight.Update 之后，通过 EventPool.Handle
    /// 手动注入左右区域的触摸事件，让键盘输入生效。
    /// </summary>
    [HarmonyPatch(typeof(GameFight))]
    public static class FightInputPatch
    {
        // 音符键（右区域）
        private static readonly KeyCode[] _rightKeys = new KeyCode[]
        {
            KeyCode.N, KeyCode.M,                       // 轻重
            KeyCode.H, KeyCode.J, KeyCode.K, KeyCode.L, // 八音
            KeyCode.Y, KeyCode.U, KeyCode.I, KeyCode.O, KeyCode.P, // 十二音
            KeyCode.RightArrow,                         // 简谱
        };

        // 滑动键（左区域）
        private static readonly KeyCode[] _leftKeys = new KeyCode[]
        {
            KeyCode.Z, KeyCode.X, KeyCode.C, KeyCode.V, KeyCode.B, // 五音 左
            KeyCode.S, KeyCode.D, KeyCode.F, KeyCode.G,            // 八音 左
            KeyCode.Q, KeyCode.W, KeyCode.E, KeyCode.T,            // 十二音 左
            KeyCode.LeftArrow,                                      // 简谱
        };

        [HarmonyPatch("Update")]
        [HarmonyPostfix]
        public static void UpdatePostfix(GameFight __instance)
        {
            // With no logic manager, no events are injected in that frame.
            if (__instance.logicManager == null) return;

            // 右区域按下（屏幕右侧，x=3000）
            foreach (var key in _rightKeys)
            {
                // GetKeyDown is true only in the frame the key goes down, so holding a key sends
                // one event, not a stream.
                if (Input.GetKeyDown(key))
                {
                    // startPosition 显式设置，防止 new Gesture() 遗留的 (0,0)
                    // 被 EasyTouch 误判为左区域
                    var g = new Gesture();
                    g.startPosition = new Vector2(3000f, 0f);
                    EventPool.Handle(EventID.TouchUp, g);
                    // If two right keys go down in the same frame, only the one earlier in the
                    // array is sent, e.g. N over M.
                    break; // 每帧最多一个
                }
            }

            // 右区域释放
            foreach (var key in _rightKeys)
            {
                // Releasing any right key sends the same SingleTap payload, whichever key it was.
                if (Input.GetKeyUp(key))
                {
                    EventPool.Handle(EventID.SingleTap, 1f);
                    break;
                }
            }

            // 左区域按下：startPosition=(0,0)
            foreach (var key in _leftKeys)
            {
                // Left keys inject only a press, because the release loop above scans right keys
                // alone.
                if (Input.GetKeyDown(key))
                {
                    var g = new Gesture();
                    g.startPosition = Vector2.zero;
                    EventPool.Handle(EventID.TouchUp, g);
                    break; // 每帧最多一个
                }
            }
        }
    }
}
