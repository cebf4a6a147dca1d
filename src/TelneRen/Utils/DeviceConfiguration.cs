/*
 * Pushes inspector-set orientation, frame rate and sleep choices into Unity's global Screen and
 * Application settings. Start applies them all in a fixed order. The public Apply methods can also
 * be called later to change one setting at a time.
 */
using UnityEngine;

namespace TelneRen.Utils
{
    // Applies the orientation, frame rate and sleep settings when the scene starts.
    public class DeviceConfiguration : MonoBehaviour
    {
        /// <summary>
        /// The values are picked so that negating them gives Unity's SleepTimeout constants: 1
        /// becomes -1 (never sleep) and 2 becomes -2 (system setting).
        /// </summary>
        public enum SleepTimeout
        {
            NeverSleep = 1,
            SystemSetting = 2
        }

        public bool landscapeLeft = true;
        public bool landscapeRight = true;
        public bool portrait;
        public bool portraitUpsideDown;
        public int targetFramerate = 60;
        public SleepTimeout sleepTimeout = SleepTimeout.NeverSleep;

        private void Start()
        {
            ApplyLandscapeOrientation(landscapeLeft, landscapeRight);
            ApplyPortraitOrientation(portrait, portraitUpsideDown);
            ApplyFramerate(targetFramerate);
            ApplySleepTimeout(sleepTimeout);
            // On mobile the autorotate flags set above only take effect while orientation is
            // AutoRotation, so this step comes after them.
            if (Application.isMobilePlatform)
            {
                Screen.orientation = ScreenOrientation.AutoRotation;
            }
        }

        public void ApplyLandscapeOrientation(bool left, bool right)
        {
            Screen.autorotateToLandscapeLeft = left;
            Screen.autorotateToLandscapeRight = right;
        }

        public void ApplyPortraitOrientation(bool up, bool upsideDown)
        {
            Screen.autorotateToPortrait = up;
            Screen.autorotateToPortraitUpsideDown = upsideDown;
        }

        public void ApplyFramerate(int framerate)
        {
            // Negative inputs are clamped to zero, so -30 is applied as 0.
            Application.targetFrameRate = Mathf.Max(0, framerate);
        }

        public void ApplySleepTimeout(SleepTimeout value)
        {
            // The negation turns the enum into Unity's constant, so NeverSleep (1) is stored as
            // -1.
            Screen.sleepTimeout = -(int)value;
        }
    }
}
