namespace TelneRen.Extensions
{
    // The pointer helpers over the EventSystem; the game calls none of them.
    public static class EventSystemExtensions
    {
    }
}
