using TelneRen.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace TelneRen.UI
{
    // Writes the application version, between prefix and postfix, into the Text on this object.
    public class ApplicationVersionLabel : MonoBehaviour
    {
        public string prefix;
        public string postfix;

        private void Start()
        {
            GetComponent<Text>().text = ApplicationVersionNumber.Get(prefix, postfix);
        }
    }
}
