/*
 * Exercises the fight features: GameMenu's own Update being skipped, combo texts being announced,
 * keys turned into touch events, and an auto-play mode that hits each note once inside its window.
 * Fights are built by hand from clips whose private curTime and timeNeed are set through Traverse.
 * The clips sit on one boss track that is 0.5 s late, and the track goes into the logic manager's
 * private dictionary. Each Listen list holds one argument array per event raised.
 */
using System.Collections.Generic;
using HarmonyLib;
using HedgehogTeam.EasyTouch;
using UnityEngine;
using Xunit;

namespace QuZhongJianAccessibility.Tests
{
    public class FightTests : HostTest
    {
        public FightTests(HostFixture host) : base(host) { }

        private static BossAttack Attack(string playerText = null, string bossText = null, PlayerClickType click = PlayerClickType.Click)
        {
            var attack = new BossAttack();
            attack.bossConfig.playerText = playerText;
            attack.bossConfig.bossText = bossText;
            attack.playerConfig.playerClickType = click;
            return attack;
        }

        private static LogicBossClip Clip(BossAttack attack, float curTime)
        {
            var clip = new LogicBossClip { clipDataInstance = attack };
            Traverse.Create(clip).Field("curTime").SetValue(curTime);
            // Every clip gets a late perfect time of 0.25 s, which the hit-window test relies on.
            Traverse.Create(clip).Field("timeNeed").SetValue(new TimeNeed { LatePerfectTime = 0.25f });
            return clip;
        }

        private static void SetTime(LogicBossClip clip, float curTime) => Traverse.Create(clip).Field("curTime").SetValue(curTime);

        /// <summary>A fight whose one track is 0.5 s late.</summary>
        private GameFight Fight(params LogicClip[] clips)
        {
            var track = new LogicBossTrack { adjustDelay = 0.5f };
            track.clipDataBases.AddRange(clips);
            var manager = new LogicManager();
            // GetValue returns the manager's own dictionary, so the track added under key 1 is the
            // one the manager holds.
            Traverse.Create(manager).Field("logicBaseDic").GetValue<Dictionary<int, LogicBase>>()[1] = track;
            var fight = Add<GameFight>("GameFight");
            fight.logicManager = manager;
            return fight;
        }

        /// <summary>
        /// Alt and Backslash must be held together; Backslash alone must not toggle, as the
        /// auto-play test checks.
        /// </summary>
        private static void ToggleAutoPlay() => Press(KeyCode.LeftAlt, KeyCode.Backslash);

        /// <summary>
        /// Reads the start x of the Gesture passed as an event's first argument.
        /// </summary>
        private static float X(object[] args) => ((Gesture)args[0]).startPosition.x;

        [Fact]
        public void GameMenuOwnUpdateIsSkipped()
        {
            var menu = Add<GameMenu>("GameMenu");
            PlayerLoop.RunFrame();
            // One frame with GameMenu active must leave its counter at 0, so its own Update must
            // not have run.
            Assert.Equal(0, menu.updates);
        }

        [Fact]
        public void ComboTextsAndMultipleClicksAreAnnounced()
        {
            var player = Add<GraphicPlayer>("GraphicPlayer");
            player.OnText(Attack(playerText: "三连"));
            player.OnText(Attack(bossText: "二连", click: PlayerClickType.MultipleClick));
            player.OnText(Attack(playerText: "三连！", bossText: "二连", click: PlayerClickType.MultipleClick));
            player.OnText(Attack(playerText: "普通"));
            Assert.Equal(new[] { "三连", "二连", "连打" }, Spoken);
        }

        [Fact]
        public void FightKeysAreSentAsTouchEvents()
        {
            var touches = Listen(EventID.TouchUp);
            var taps = Listen(EventID.SingleTap);
            var fight = Add<GameFight>("GameFight");
            Press(KeyCode.N);
            // While the fight has no logic manager, keys are not turned into touches.
            Assert.Empty(touches);

            fight.logicManager = new LogicManager();
            // With three keys held in one frame, exactly two TouchUp events must follow, at x 3000
            // and then 0; the empty frame after them must give one SingleTap with the argument 1.
            PlayerLoop.RunFrame(KeyCode.N, KeyCode.M, KeyCode.Z);
            Assert.Equal(new[] { 3000f, 0f }, new[] { X(touches[0]), X(touches[1]) });
            Assert.Equal(2, touches.Count);
            PlayerLoop.RunFrame();
            Assert.Equal(new object[] { 1f }, taps[0]);
            Assert.Single(taps);
        }

        [Fact]
        public void AltBackslashTogglesAutoPlayWhichHitsEachNoteOnceInItsWindow()
        {
            var hits = Listen(EventID.FingerUp);
            var tap = new BossAttack { Id = 1, Start = 1f };
            var slide = new BossAttack { Id = 2, Start = 1f };
            slide.playerConfig.playerClickType = PlayerClickType.Slide;
            Fight(Clip(tap, 1.5f), Clip(slide, 1.5f));
            Press(KeyCode.Backslash);
            Assert.Empty(hits);

            ToggleAutoPlay();
            // The extra frame must not hit the same notes again: tap and slide give one FingerUp
            // each, at x 3000 and 0.
            PlayerLoop.RunFrame();
            Assert.Equal(new[] { 3000f, 0f }, new[] { X(hits[0]), X(hits[1]) });
            Assert.Equal(2, hits.Count);
            ToggleAutoPlay();
        }

        [Fact]
        public void NotesAreHitOnlyFromTheirStartToTheLatePerfectEdge()
        {
            var hits = Listen(EventID.FingerUp);
            var early = new BossAttack { Id = 1, Start = 1.25f };
            var lastEdge = new BossAttack { Id = 2, Start = 0.75f };
            var late = new BossAttack { Id = 3, Start = 0.5f };
            var prohibited = new BossAttack { Id = 4, Start = 1f, prohibitClick = true };
            var scene = new BossAttack { Id = 5, Start = 1f, trackPlayType = TrackPlayType.Scene };
            var onTime = new BossAttack { Id = 6, Start = 1f };
            // With curTime 1.5 and the track 0.5 s late, the notes stand at 1.0. early (1.25) has
            // not started, onTime (1.0) is at its start, and lastEdge (0.75 + 0.25) is exactly at
            // its late edge. late (0.5 + 0.25 = 0.75) is past its edge, and the prohibited and
            // scene notes are skipped, which leaves two hits.
            Fight(Clip(early, 1.5f), Clip(lastEdge, 1.5f), Clip(late, 1.5f), Clip(prohibited, 1.5f), Clip(scene, 1.5f), Clip(onTime, 1.5f));

            ToggleAutoPlay();
            Assert.Equal(2, hits.Count);
            ToggleAutoPlay();
        }

        [Fact]
        public void LongNotesAreReleasedOnlyAfterAJudgedPressAndMusouHitsAtOnce()
        {
            var presses = Listen(EventID.FingerUp);
            var releases = Listen(EventID.SyncFingerUp);
            var musouHits = Listen(EventID.PlayerClickBoss);
            var hold = new BossAttack { Id = 1, Start = 1f, End = 3f };
            hold.playerConfig.playerClickType = PlayerClickType.LongClick;
            var musou = new BossAttack { Id = 2, Start = 1f, End = 3f };
            musou.playerConfig.playerClickType = PlayerClickType.Musou;
            var holdClip = Clip(hold, 1.5f);
            Fight(holdClip, Clip(musou, 1.5f));

            ToggleAutoPlay();
            // Only the hold note presses, while the musou note is judged LongPerfect at once and
            // reported through PlayerClickBoss with a count of 1.
            Assert.Single(presses);
            Assert.Equal(ClickResult.LongPerfect, musou.clickResult);
            Assert.Equal(new object[] { musou, ClickResult.LongPerfect, 1 }, musouHits[0]);
            // At 3.5, which the 0.5 s delay brings to the hold's end of 3, the release is due, but
            // clickResult is still NoClick, so no release may be sent until a result is set.
            SetTime(holdClip, 3.5f);
            PlayerLoop.RunFrame();
            Assert.Empty(releases);

            hold.clickResult = ClickResult.LongGood;
            PlayerLoop.RunFrame();
            // Two frames must give one release, and the musou note must not be hit a second time.
            PlayerLoop.RunFrame();
            Assert.Equal(new object[] { 1f }, releases[0]);
            Assert.Single(releases);
            Assert.Single(musouHits);
            ToggleAutoPlay();
        }
    }
}
