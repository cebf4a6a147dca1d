using UnityEngine;

namespace TelneRen.Utils
{
    // Something in the scene that does its thing when triggered.
    public class ActionEvent : MonoBehaviour
    {
        public virtual void TriggerAction()
        {
        }
    }
}
