/*
 * Builds a display string by placing the application's version between the given prefix and
 * postfix.
 */
using UnityEngine;

namespace TelneRen.Utils
{
    public static class ApplicationVersionNumber
    {
        public static string Get(string prefix, string postfix)
        {
            return prefix + Application.version + postfix;
        }
    }
}
