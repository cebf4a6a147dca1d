/*
 * Finds the object named CreditsPanel on first use, caches its PanelBase and shows it animated.
 */
using UnityEngine;
using TelneRen.UI;

public class OpenCredits : MonoBehaviour {

	private PanelBase _creditsPanel;
	public void OpenCreditsPanel(){
		if(_creditsPanel == null){
			_creditsPanel = GameObject.Find("CreditsPanel").GetComponent<PanelBase>();
		}
		if(_creditsPanel != null){
			_creditsPanel.Show(true);
		}
	}

}
