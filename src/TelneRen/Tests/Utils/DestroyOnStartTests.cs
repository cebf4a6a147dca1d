/*
 * Play-mode test that an object carrying DestroyOnStart is gone after startup: Setup creates it
 * before the tests, and after one physics step GameObject.Find by its name must return null.
 */
using System.Collections;
using TelneRen.Utils;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;

namespace TelneRen.Tests.Utils {

	[TestFixture]
	[TestOf(typeof(DestroyOnStart))]
	[Author("Sample Author", "author@mail.example")]
	public class DestroyOnStartTests : IPrebuildSetup {
		private GameObject go;

		public void Setup() {
			go = new GameObject("DestroyOnStart");
			go.AddComponent<DestroyOnStart>();
		}

		[UnityTest]
		public IEnumerator ObjectIsDestroyedAfterStart() {
			yield return new WaitForFixedUpdate();
			go = GameObject.Find("DestroyOnStart");

			Assert.That(go, Is.Null);
		}
	}
}
