/*
 * Forwards its triggered action to the assigned DeskManager, passing its own GameObject.
 */
using UnityEngine;
using TelneRen.Utils;
using TelneRen.Extensions;

public class DeskElement : ActionEvent
{

    public DeskManager Manager;

    public override void TriggerAction()
    { 
        if (Manager) Manager.OnElementUsed(gameObject);
    }

}
