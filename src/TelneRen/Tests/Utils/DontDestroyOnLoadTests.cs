/*
 * Play-mode tests that DontDestroyOnLoad moves the top of its object's hierarchy into the
 * persistent scene. Setup builds three cases: the component on a root, on a child of a root, and
 * on a grandchild. Each test marks an extra plain object as DontDestroyOnLoad so its scene
 * property points at that persistent scene. It then lists that scene's root objects and checks
 * which of the created objects appear there.
 */
using System.Collections;
using System.Collections.Generic;
using TelneRen.Utils;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;

namespace TelneRen.Tests.Utils {

	[TestFixture]
	[TestOf(typeof(DontDestroyOnLoad))]
	[Author("Sample Author", "author@mail.example")]
	public class DontDestroyOnLoadTests : IPrebuildSetup {
		private GameObject go;
		private GameObject go2;
		private GameObject go3;
		private GameObject go4;
		private GameObject go5;
		private GameObject go6;
		private GameObject testObj;
		private List<GameObject> dontDestroyList;

		/// <summary>
		/// Only the deepest object in each chain carries the component; Root2 and Root3 never do,
		/// yet the tests expect them in the persistent scene.
		/// </summary>
		public void Setup() {
			go = new GameObject("DontDestroy");
			go.AddComponent<DontDestroyOnLoad>();

			go2 = new GameObject("Root2");
			go3 = new GameObject("Child2");
			go3.transform.SetParent(go2.transform);
			go3.AddComponent<DontDestroyOnLoad>();

			go4 = new GameObject("Root3");
			go5 = new GameObject("Child3");
			go5.transform.SetParent(go4.transform);
			go6 = new GameObject("Child33");
			go6.transform.SetParent(go5.transform);
			go6.AddComponent<DontDestroyOnLoad>();

			testObj = new GameObject("TestObj");
		}

		/// <summary>
		/// One list is shared by all tests, so each test clears it before refilling.
		/// </summary>
		[OneTimeSetUp]
		public void Init() {
			dontDestroyList = new List<GameObject>();
		}

		[OneTimeTearDown]
		public void CleanUp() {
			Object.DestroyImmediate(go);
			Object.DestroyImmediate(go2);
			Object.DestroyImmediate(go3);
			Object.DestroyImmediate(go4);
			Object.DestroyImmediate(go5);
			Object.DestroyImmediate(go6);
			Object.DestroyImmediate(testObj);
		}

		[UnityTest]
		public IEnumerator ObjectIsMarkedAsDontDestroy() {
			go = GameObject.Find("DontDestroy");
			testObj = GameObject.Find("TestObj");
			// After this call testObj.scene is the persistent scene, which gives the test a handle
			// to query its roots.
			Object.DontDestroyOnLoad(testObj);
			yield return new WaitForFixedUpdate();

			dontDestroyList.Clear();
			GameObject[] scene = testObj.scene.GetRootGameObjects();
			dontDestroyList.AddRange(scene);

			// Here the component sits on a root object, so that object itself must be among the
			// roots.
			Assert.That(dontDestroyList, Contains.Item(go));
		}

		[UnityTest]
		public IEnumerator ObjectRootIsMarkedAsDontDestroy_SingleParent() {
			go2 = GameObject.Find("Root2");
			go3 = GameObject.Find("Child2");
			testObj = GameObject.Find("TestObj");
			Object.DontDestroyOnLoad(testObj);
			yield return new WaitForFixedUpdate();

			dontDestroyList.Clear();
			dontDestroyList.AddRange(testObj.scene.GetRootGameObjects());

			// Child objects are never scene roots, so Child2 must be absent even though it carries
			// the component; its parent is listed instead.
			Assert.That(dontDestroyList, Has.Member(go2));
			Assert.That(dontDestroyList, Has.No.Member(go3));
		}

		[UnityTest]
		public IEnumerator ObjectRootIsMarkedAsDontDestroy_ParentsParent() {
			go4 = GameObject.Find("Root3");
			go5 = GameObject.Find("Child3");
			go6 = GameObject.Find("Child33");
			testObj = GameObject.Find("TestObj");
			Object.DontDestroyOnLoad(testObj);
			yield return new WaitForFixedUpdate();

			dontDestroyList.Clear();
			dontDestroyList.AddRange(testObj.scene.GetRootGameObjects());

			// Two levels up: Root3 must be listed, while neither the middle child nor the marked
			// grandchild may be.
			Assert.That(dontDestroyList, Has.Member(go4));
			Assert.That(dontDestroyList, Has.No.Member(go5));
			Assert.That(dontDestroyList, Has.No.Member(go6));
		}
	}
}
