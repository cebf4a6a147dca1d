/*
 * Four overloads cover EventHandler, EventHandler<T>, Action and Action<T>, and each calls the
 * delegate only when it is not null. As extension methods, they can be called on a null field
 * without a NullReferenceException. The delegate arrives as a parameter copy, so a listener that
 * unsubscribes between the check and the call cannot make it null.
 */
using System;

namespace TelneRen.Extensions
{
    // Raise an event or callback only when something listens.
    public static class DelegateExtensions
    {
        public static void SafeInvoke(this EventHandler handler, object sender, EventArgs args)
        {
            if (handler != null)
            {
                handler(sender, args);
            }
        }

        public static void SafeInvoke<T>(this EventHandler<T> handler, object sender, T args)
        {
            if (handler != null)
            {
                handler(sender, args);
            }
        }

        public static void SafeInvoke(this Action action)
        {
            if (action != null)
            {
                action();
            }
        }

        public static void SafeInvoke<T>(this Action<T> action, T arg)
        {
            if (action != null)
            {
                action(arg);
            }
        }
    }
}
