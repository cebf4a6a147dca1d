using System.Collections;
using System.Linq;
using NUnit.Framework;
using Spine.Unity;
using TelneRen.Audio;
using TelneRen.Collections;
using TelneRen.Gameplay;
using TelneRen.Spine;
using TelneRen.UserInput;
using TelneRen.Utils;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.TestTools;

namespace Game.Tests.Framework
{
    public class FrameworkTests
    {
        class Manager : MonoSingleton<Manager>
        {
            public static int inits;
            public override void Init() { base.Init(); inits++; }
        }

        [System.Serializable]
        public class Account { public string userName; public int userId; }

        [SetUp]
        public void Clean() { EngineLoop.Reset(); Manager.inits = 0; }

        [Test]
        public void MonoSingletonFindsOrCreatesItsObjectAndInitsOnce()
        {
            var placed = new GameObject("Placed").AddComponent<Manager>();
            Assert.That(Manager.Instance, Is.SameAs(placed));
            new GameObject("Duplicate").AddComponent<Manager>();
            Assert.That(Manager.Instance, Is.SameAs(placed));
            Assert.That(Manager.inits, Is.EqualTo(1));
            Object.DestroyImmediate(placed.gameObject);
            Assert.That(Manager.Instance, Is.Not.Null.And.Not.SameAs(placed));
            Assert.That(Manager.inits, Is.EqualTo(2));
        }

        [Test]
        public void UniqueRandomSequenceGivesEachValueOncePerRoundAndNeverARemovedOne()
        {
            var sequence = new UniqueRandomSequence(5);
            sequence.RemoveElement(2);
            var round = Enumerable.Range(0, 4).Select(i => sequence.NextValue).OrderBy(v => v);
            Assert.That(round, Is.EqualTo(new[] { 0, 1, 3, 4 }));
            Assert.That(Enumerable.Range(0, 8).Select(i => sequence.NextValue), Has.None.EqualTo(2));
            var single = new UniqueRandomSequence(1);
            single.RemoveElement(0);
            Assert.That(single.NextValue, Is.EqualTo(-1));
        }

        [Test]
        public void SerializableCollectionsRoundTripThroughJsonUtility()
        {
            var accounts = new SerializableDictionary<string, Account> { ["ana"] = new Account { userName = "ana", userId = -101 } };
            var pending = new SerializableHashSet<int> { 3, 7 };
            var accountsBack = JsonUtility.FromJson<SerializableDictionary<string, Account>>(JsonUtility.ToJson(accounts));
            var pendingBack = JsonUtility.FromJson<SerializableHashSet<int>>(JsonUtility.ToJson(pending));
            Assert.That(accountsBack["ana"].userId, Is.EqualTo(-101));
            Assert.That(pendingBack, Is.EquivalentTo(new[] { 3, 7 }));
        }

        [UnityTest]
        public IEnumerator GameCameraRunsTheTransitionChosenByIdForItsDuration()
        {
            var camera = new GameObject("Main Camera").AddComponent<GameCamera>();
            var fade = camera.gameObject.AddComponent<CameraTransitionBase>();
            fade.id = "FADE";
            fade.transitionMaterial = new Material(Shader.Find("Transition"));
            fade.transitionOutDuration = 0.5f;
            camera.SetTransitionById("FADE");
            float start = Time.unscaledTime;
            yield return camera.TransitionOutCoroutine();
            Assert.That(Time.unscaledTime - start, Is.EqualTo(0.5f).Within(2 * EngineLoop.FrameStep));
            Assert.That(fade.transitionMaterial.GetFloat("_Cutoff"), Is.EqualTo(1f));
        }

        [Test]
        public void StackedControllersReadTheKeyboardWhileInputIsEnabled()
        {
            var controllers = new GameObject("Controllers").AddComponent<StackedControllers>();
            int jumps = 0, attacks = 0;
            controllers.SetControlledTransform(controllers.transform);
            controllers.SetAButtonDownDelegate(() => jumps++);
            controllers.SetBButtonDownDelegate(() => attacks++);
            Input.SetKey(KeyCode.Space, true);
            Input.SetKey(KeyCode.X, true);
            Input.SetKey(KeyCode.RightArrow, true);
            EngineLoop.Step();
            EngineLoop.Step();
            Assert.That((jumps, attacks, controllers.GetRawHorizontalAxis(0)), Is.EqualTo((1, 1, 1f)));
            controllers.controllers[0].inputEnabled = false;
            Assert.That(controllers.GetRawHorizontalAxis(0), Is.EqualTo(0f));
        }

        [Test]
        public void AudioManagerPlaysOneShotsOnFreeSourcesAndMutes()
        {
            var clip = AudioClip.Create("pop", 44100, 1, 44100, false);
            AudioManager.Instance.mute = true;
            var first = AudioManager.Instance.PlayAudioClip(clip);
            var second = AudioManager.Instance.PlayAudioClip(clip);
            Assert.That(first.isPlaying && second.isPlaying && first.mute, Is.True);
            Assert.That(second, Is.Not.SameAs(first));
            EngineLoop.Run(1.5f);
            Assert.That(AudioManager.Instance.PlayAudioClip(clip), Is.SameAs(first));
        }

        [Test]
        public void SpineAnimationPlayerPlaysOnItsSkeletonAndTellsWhenAOneShotIsDone()
        {
            var data = ScriptableObject.CreateInstance<SkeletonDataAsset>();
            data.animations.Add(new Spine.Animation("Land", 0.5f));
            var character = new GameObject("Character");
            new GameObject("Skeleton").transform.SetParent(character.transform);
            character.transform.GetChild(0).gameObject.AddComponent<SkeletonAnimation>().skeletonDataAsset = data;
            var player = character.AddComponent<SpineAnimationPlayer>();
            Assert.That((player.HasAnimation("Land"), player.HasAnimation("Fly"), player.GetAninmationDuration("Land")), Is.EqualTo((true, false, 0.5f)));
            player.Play(0, "Land");
            EngineLoop.Run(0.4f);
            Assert.That((player.currentAnimationName, player.currentAnimationTime < 1f), Is.EqualTo(("Land", true)));
            EngineLoop.Run(0.2f);
            Assert.That(player.currentAnimationTime, Is.GreaterThan(1f));
        }
    }
}
