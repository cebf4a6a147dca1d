// The first commit's tests are Unity play-mode tests: IPrebuildSetup, exception checks, temporary data folder.
[assembly: UnityEngine.TestTools.PlayModeTests]
