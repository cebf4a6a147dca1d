// The framework's tests write NUnit's [Range] under `using UnityEngine;`, which also has a RangeAttribute: NUnit's is meant.
global using RangeAttribute = NUnit.Framework.RangeAttribute;

// The framework's tests (src/TelneRen/Tests) are Unity play-mode tests: IPrebuildSetup, exception checks, temporary data folder.
[assembly: UnityEngine.TestTools.PlayModeTests]
