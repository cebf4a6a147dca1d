/*
 * Play-mode tests for the version label component. Three GameObjects each get a Text and the
 * label, with a different prefix and postfix pair: none, prefix only, and both. After one frame
 * each test finds its object by name. It then checks that the Text shows exactly what
 * ApplicationVersionNumber.Get returns for the same pair. Setup builds the objects before the
 * tests run, and the one-time teardown destroys them.
 */
using System.Collections;
using TelneRen.UI;
using TelneRen.Utils;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;
using UnityEngine.UI;

namespace TelneRen.Tests.UI {

	[TestFixture]
	[TestOf(typeof(ApplicationVersionLabel))]
	[Author("Sample Author", "author@mail.example")]
	public class ApplicationVersionLabelTests : IPrebuildSetup {
		private GameObject go1;
		private GameObject go2;
		private GameObject go3;

		private readonly string go1Prefix = string.Empty;
		private readonly string go1Postfix = string.Empty;

		private readonly string go2Prefix = "V. ";
		private readonly string go2Postfix = string.Empty;

		private readonly string go3Prefix = "Prefix";
		private readonly string go3Postfix = "Postfix";

		/// <summary>
		/// Called as the prebuild hook before any test runs; Text is added ahead of the label
		/// component because the tests read the result from that Text.
		/// </summary>
		public void Setup() {
			go1 = new GameObject("VersionLabel1");
			go1.AddComponent<RectTransform>();
			go1.AddComponent<Text>();
			go1.AddComponent<ApplicationVersionLabel>();

			go1.GetComponent<ApplicationVersionLabel>().prefix = go1Prefix;
			go1.GetComponent<ApplicationVersionLabel>().postfix = go1Postfix;

			go2 = new GameObject("VersionLabel2");
			go2.AddComponent<RectTransform>();
			go2.AddComponent<Text>();
			go2.AddComponent<ApplicationVersionLabel>();

			go2.GetComponent<ApplicationVersionLabel>().prefix = go2Prefix;
			go2.GetComponent<ApplicationVersionLabel>().postfix = go2Postfix;

			go3 = new GameObject("VersionLabel3");
			go3.AddComponent<RectTransform>();
			go3.AddComponent<Text>();
			go3.AddComponent<ApplicationVersionLabel>();

			go3.GetComponent<ApplicationVersionLabel>().prefix = go3Prefix;
			go3.GetComponent<ApplicationVersionLabel>().postfix = go3Postfix;
		}

		/// <summary>
		/// The fields may hold the objects found by name in the tests, so the same scene objects
		/// are destroyed.
		/// </summary>
		[OneTimeTearDown]
		public void CleanUp() {
			Object.DestroyImmediate(go1);
			Object.DestroyImmediate(go2);
			Object.DestroyImmediate(go3);
		}

		[UnityTest]
		public IEnumerator ApplicationVersionLabel_NoPrefix_NoPostfix() {
			// Lets one frame pass so the component's lifecycle callbacks have run before the Text
			// is read.
			yield return new WaitForEndOfFrame();

			// Found by name, so the three objects must keep distinct names.
			go1 = GameObject.Find("VersionLabel1");

			Assert.That(go1.GetComponent<Text>().text, Is.EqualTo(ApplicationVersionNumber.Get(go1Prefix, go1Postfix)));
		}

		[UnityTest]
		public IEnumerator ApplicationVersionLabel_PrefixOnly() {
			yield return new WaitForEndOfFrame();

			go2 = GameObject.Find("VersionLabel2");

			Assert.That(go2.GetComponent<Text>().text, Is.EqualTo(ApplicationVersionNumber.Get(go2Prefix, go2Postfix)));
		}

		[UnityTest]
		public IEnumerator ApplicationVersionLabel_WithPrefix_WithPostfix() {
			yield return new WaitForEndOfFrame();

			go3 = GameObject.Find("VersionLabel3");

			Assert.That(go3.GetComponent<Text>().text, Is.EqualTo(ApplicationVersionNumber.Get(go3Prefix, go3Postfix)));
		}
	}
}
