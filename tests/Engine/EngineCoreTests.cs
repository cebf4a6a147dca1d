using System.Collections;
using System.Collections.Generic;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.TestTools;

namespace Game.Tests.Engine
{
    public class EngineCoreTests
    {
        class Probe : MonoBehaviour
        {
            public static List<string> log = new List<string>();
            public Probe other;
            public List<int> values = new List<int>();
            int hidden;
            void Awake() => log.Add("Awake");
            void OnEnable() => log.Add("OnEnable");
            void Start() => log.Add("Start");
            void Update() => log.Add("Update");
            void OnDisable() => log.Add("OnDisable");
            void OnDestroy() => log.Add("OnDestroy");
            public int Hidden { get => hidden; set => hidden = value; }
        }

        [SetUp]
        public void Clean() { EngineLoop.Reset(); Probe.log.Clear(); }

        [Test]
        public void LifecycleFollowsUnityOrder()
        {
            var go = new GameObject("A");
            go.SetActive(false);
            go.AddComponent<Probe>();
            EngineLoop.Step();
            Assert.That(Probe.log, Is.Empty);
            go.SetActive(true);
            EngineLoop.Step();
            go.SetActive(false);
            Object.Destroy(go);
            Assert.That(go != null);
            EngineLoop.Step();
            Assert.That(go == null);
            Assert.That(Probe.log, Is.EqualTo(new[] { "Awake", "OnEnable", "Start", "Update", "OnDisable", "OnDestroy" }));
        }

        [Test]
        public void QuitDisablesEverythingBeforeDestroyingAny()
        {
            new GameObject("A").AddComponent<Probe>();
            new GameObject("B").AddComponent<Probe>();
            Probe.log.Clear();
            EngineLoop.Quit();
            Assert.That(Probe.log, Is.EqualTo(new[] { "OnDisable", "OnDisable", "OnDestroy", "OnDestroy" }));
        }

        [UnityTest]
        public IEnumerator WaitForSecondsWaitsGameTimeAndStopsWithItsObject()
        {
            var host = new GameObject("Host").AddComponent<Probe>();
            float resumed = -1f;
            IEnumerator Wait() { yield return new WaitForSeconds(0.5f); resumed = Time.time; }
            host.StartCoroutine(Wait());
            float start = Time.time;
            yield return new WaitForSeconds(1f);
            Assert.That(resumed - start, Is.InRange(0.5f, 0.5f + 2 * EngineLoop.FrameStep));
            resumed = -1f;
            host.StartCoroutine(Wait());
            host.gameObject.SetActive(false);
            yield return new WaitForSeconds(1f);
            Assert.That(resumed, Is.EqualTo(-1f));
        }

        [Test]
        public void InstantiateCopiesSerializedFieldsAndRemapsReferences()
        {
            var root = new GameObject("Root");
            var child = new GameObject("Child");
            child.transform.SetParent(root.transform);
            var a = root.AddComponent<Probe>();
            a.other = child.AddComponent<Probe>();
            a.values.Add(7);
            a.Hidden = 5;
            var copy = Object.Instantiate(a);
            Assert.That(copy.name, Is.EqualTo("Root(Clone)"));
            Assert.That(copy.other, Is.SameAs(copy.transform.GetChild(0).GetComponent<Probe>()));
            Assert.That(copy.values, Is.EqualTo(new[] { 7 }).And.Not.SameAs(a.values));
            Assert.That(copy.Hidden, Is.Zero);
        }

        [UnityTest]
        public IEnumerator DontDestroyOnLoadSurvivesLoadScene()
        {
            var kept = new GameObject("Kept");
            var lost = new GameObject("Lost");
            Object.DontDestroyOnLoad(kept);
            Assert.That(kept.scene.name, Is.EqualTo("DontDestroyOnLoad"));
            SceneManager.LoadScene("NoSuchScene");
            yield return null;
            Assert.That(SceneManager.GetActiveScene().name, Is.EqualTo("NoSuchScene"));
            Assert.That(kept != null && lost == null);
        }

        [System.Serializable] public class Saved { public int n; public string s; public Vector3 v; public List<Saved> list; }

        [Test]
        public void JsonUtilityAndPngRoundTrip()
        {
            var json = JsonUtility.ToJson(new Saved { n = 3, s = "x", v = Vector3.up, list = new List<Saved> { new Saved { n = 4 } } });
            var back = JsonUtility.FromJson<Saved>(json);
            Assert.That((back.n, back.s, back.v, back.list[0].n), Is.EqualTo((3, "x", Vector3.up, 4)));
            var tex = new Texture2D(3, 2);
            tex.SetPixel(2, 1, Color.red);
            var loaded = new Texture2D(1, 1);
            Assert.That(loaded.LoadImage(tex.EncodeToPNG()), Is.True);
            Assert.That((loaded.width, loaded.height, loaded.GetPixel(2, 1), loaded.GetPixel(0, 0)), Is.EqualTo((3, 2, Color.red, tex.GetPixel(0, 0))));
        }
    }
}
