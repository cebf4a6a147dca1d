/*
 * Play-mode tests for DeviceConfiguration. Setup builds one object whose component holds chosen
 * orientation, frame-rate and sleep values. The On-Play tests check, after one physics step, that
 * Screen and Application report those values. The Sets tests find the same component again and
 * call its Apply methods directly with parameterised inputs, overwriting the global Screen and
 * Application state. The On-Play checks only hold while no Sets test has changed that state first.
 */
using System.Collections;
using TelneRen.Utils;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;

namespace TelneRen.Tests.Utils {

	[TestFixture]
	[TestOf(typeof(DeviceConfiguration))]
	[Author("Sample Author", "author@mail.example")]
	public class DeviceConfigurationTests : IPrebuildSetup {
		private GameObject go;
		private DeviceConfiguration deviceConf;
		/// <summary>
		/// The two unset bools default to false, so the start state mixes enabled and disabled
		/// orientations and each assertion can tell them apart.
		/// </summary>
		private readonly bool startingLandscapeLeft = true;
		private readonly bool startingLandscapeRight;
		private readonly bool startingPortrait;
		private readonly bool startingPortraitUpsideDown = true;
		private readonly int startingTargetFramerate = 30;
		private readonly DeviceConfiguration.SleepTimeout startingSleepTime = DeviceConfiguration.SleepTimeout.NeverSleep;

		/// <summary>
		/// Runs as the prebuild hook; the component's fields are set right after AddComponent so
		/// they are in place when the scene starts playing.
		/// </summary>
		public void Setup() {
			go = new GameObject("DeviceConf");

			deviceConf = go.AddComponent<DeviceConfiguration>();
			deviceConf.landscapeLeft = startingLandscapeLeft;
			deviceConf.landscapeRight = startingLandscapeRight;
			deviceConf.portrait = startingPortrait;
			deviceConf.portraitUpsideDown = startingPortraitUpsideDown;
			deviceConf.targetFramerate = startingTargetFramerate;
			deviceConf.sleepTimeout = startingSleepTime;
		}

		[OneTimeTearDown]
		public void CleanUp() {
			Object.DestroyImmediate(go);
		}

		[UnityTest]
		public IEnumerator AppliesLandscapeOnPlay() {
			yield return new WaitForFixedUpdate();

			Assert.That(Screen.autorotateToLandscapeLeft, Is.EqualTo(startingLandscapeLeft));
			Assert.That(Screen.autorotateToLandscapeRight, Is.EqualTo(startingLandscapeRight));
		}

		[UnityTest]
		public IEnumerator AppliesPortaitOnPlay() {
			yield return new WaitForFixedUpdate();

			Assert.That(Screen.autorotateToPortrait, Is.EqualTo(startingPortrait));
			Assert.That(Screen.autorotateToPortraitUpsideDown, Is.EqualTo(startingPortraitUpsideDown));
		}

		[UnityTest]
		public IEnumerator AppliesSleepTimeoutOnPlay() {
			yield return new WaitForFixedUpdate();

			// Expects the negated enum value; for example a member with value 1 must give
			// Screen.sleepTimeout of -1.
			Assert.That(Screen.sleepTimeout, Is.EqualTo((int) startingSleepTime * -1));
		}

		[UnityTest]
		public IEnumerator AppliesFramerateOnPlay() {
			yield return new WaitForFixedUpdate();

			Assert.That(Application.targetFrameRate, Is.EqualTo(startingTargetFramerate));
		}

		/// <summary>
		/// Restricted to the listed mobile and Windows Store players; on any other platform the
		/// test does not run.
		/// </summary>
		[UnityTest]
		[UnityPlatform(RuntimePlatform.Android, RuntimePlatform.IPhonePlayer, RuntimePlatform.WSAPlayerARM, RuntimePlatform.WSAPlayerX64, RuntimePlatform.WSAPlayerX86)]
		public IEnumerator AppliesAutoRotation() {
			yield return new WaitForFixedUpdate();

			Assert.That(Screen.orientation, Is.EqualTo(ScreenOrientation.AutoRotation));
		}

		/// <summary>
		/// Values on both bools runs all four combinations, including both false.
		/// </summary>
		[UnityTest]
		public IEnumerator SetsLandscape(
			[Values(true, false)]
			bool left,
			[Values(true, false)]
			bool right
		) {
			// Finds the component created in Setup rather than relying on the field.
			deviceConf = Object.FindObjectOfType<DeviceConfiguration>();
			deviceConf.ApplyLandscapeOrientation(left, right);
			yield return new WaitForFixedUpdate();

			Assert.That(Screen.autorotateToLandscapeLeft, Is.EqualTo(left));
			Assert.That(Screen.autorotateToLandscapeRight, Is.EqualTo(right));
		}

		[UnityTest]
		public IEnumerator SetsPortrait(
			[Values(true, false)]
			bool portrait,
			[Values(true, false)]
			bool upsideDown
		) {
			deviceConf = Object.FindObjectOfType<DeviceConfiguration>();
			deviceConf.ApplyPortraitOrientation(portrait, upsideDown);
			yield return new WaitForFixedUpdate();

			Assert.That(Screen.autorotateToPortrait, Is.EqualTo(portrait));
			Assert.That(Screen.autorotateToPortraitUpsideDown, Is.EqualTo(upsideDown));
		}

		/// <summary>
		/// Range(-100, 100, 50) runs -100, -50, 0, 50 and 100; the assertion expects negatives to
		/// read back as 0, so -50 must give 0 while 50 gives 50.
		/// </summary>
		[UnityTest]
		public IEnumerator SetsTargetFramerate(
			[Range(-100, 100, 50)]
			int frameRate
		) {
			deviceConf = Object.FindObjectOfType<DeviceConfiguration>();
			deviceConf.ApplyFramerate(frameRate);
			yield return new WaitForFixedUpdate();

			Assert.That(Application.targetFrameRate, Is.EqualTo(frameRate < 0 ? 0 : frameRate));
		}

		/// <summary>
		/// A plain test with no wait, so Screen.sleepTimeout must change as soon as
		/// ApplySleepTimeout returns; Values on the enum runs once per member.
		/// </summary>
		[Test]
		public void SetsSleepTime(
			[Values]
			DeviceConfiguration.SleepTimeout sleepTime
		) {
			deviceConf = Object.FindObjectOfType<DeviceConfiguration>();
			deviceConf.ApplySleepTimeout(sleepTime);

			Assert.That(Screen.sleepTimeout, Is.EqualTo((int) sleepTime * -1));
		}
	}
}
