/*
 * Registry step for choosing a gender. It enables the next button only while a toggle in the group
 * is on, and stores a one-character code taken from that toggle's name.
 */
using UnityEngine.UI;
using UnityEngine;

public class RegistryGenderStep : MonoBehaviour
{
    [SerializeField]
    private Button _nextButton;
    [SerializeField]
    private BetterToggleGroup _toggleGroup;
    [SerializeField]
    private GameObject _lastRegistryStep;
    [SerializeField]
    private GameObject _nextRegistryStep;

    private string _gender;

    private void Start()
    {
        // Builds the group's toggle list, which `ResetStep` later iterates.
        _toggleGroup.MyStart();
    }

    private void OnEnable()
    {
        _toggleGroup.OnChange += CheckIfComplete;
        // Checked right away on enable so the button matches whatever selection already exists.
        CheckIfComplete(_toggleGroup.Active());
    }

    private void OnDisable()
    {
        _toggleGroup.OnChange -= CheckIfComplete;
    }

    public void ResetStep()
    {
        foreach(Toggle toggle in _toggleGroup.toggles)
        {
            toggle.isOn = false;
        }
    }

    private void CheckIfComplete(Toggle toggle)
    {
        Debug.Log(toggle);
        _nextButton.interactable = toggle != null;
        if (_toggleGroup.Active() != null)
        {
            // The code is the last character of the active toggle's GameObject name, so a toggle
            // named "GenderF" gives "F". `_gender` keeps its old value when nothing is on,
            // including after `ResetStep`.
            char[] chars = _toggleGroup.Active().name.ToCharArray();
            _gender = chars[chars.Length - 1].ToString();
        }
    }

    public string GetGender()
    {
        return _gender;
    }

    public void LastRegistryStep()
    {
        _lastRegistryStep.SetActive(true);
        gameObject.SetActive(false);
    }

    public void NextRegistryStep()
    {
        _nextRegistryStep.SetActive(true);
        gameObject.SetActive(false);
    }
}
