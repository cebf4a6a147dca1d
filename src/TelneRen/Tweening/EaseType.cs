/*
 * Curves TweenUtils applies; any value other than CubicOut runs linear.
 */
namespace TelneRen.Tweening
{
    public enum EaseType
    {
        Linear,
        CubicOut
    }
}
