// They write NUnit's [Range] under `using UnityEngine;`, which also has a RangeAttribute: NUnit's is meant.
global using RangeAttribute = NUnit.Framework.RangeAttribute;

// The first commit's tests are Unity play-mode tests: IPrebuildSetup, exception checks, temporary data folder.
[assembly: UnityEngine.TestTools.PlayModeTests]
