using System;
using System.Collections.Generic;
using UnityEngine;

namespace TelneRen.UserInput
{
    // Player input, one controller per player, read from the keyboard: the horizontal axis moves,
    // button A (the "Jump" button: Space) and button B (the X key) call the delegates set for them.
    public class StackedControllers : MonoBehaviour
    {
        [Serializable]
        public class Controller
        {
            public bool inputEnabled = true;
        }

        public List<Controller> controllers = new List<Controller> { new Controller() };

        private Transform controlledTransform;
        private Action aButtonDown;
        private Action bButtonDown;

        public void SetControlledTransform(Transform target)
        {
            controlledTransform = target;
        }

        public void SetAButtonDownDelegate(Action action)
        {
            aButtonDown = action;
        }

        public void SetBButtonDownDelegate(Action action)
        {
            bButtonDown = action;
        }

        public float GetRawHorizontalAxis(int index)
        {
            return controllers[index].inputEnabled ? Input.GetAxisRaw("Horizontal") : 0f;
        }

        private void Update()
        {
            if (controlledTransform == null || !controllers[0].inputEnabled)
            {
                return;
            }
            if (Input.GetButtonDown("Jump") && aButtonDown != null)
            {
                aButtonDown();
            }
            if (Input.GetKeyDown(KeyCode.X) && bButtonDown != null)
            {
                bButtonDown();
            }
        }
    }
}
