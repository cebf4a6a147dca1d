/*
 * Registry step that turns a dropdown index into an age and moves to the previous or next step
 * object.
 */
using UnityEngine;
using UnityEngine.UI;

public class RegistryAgeStep : MonoBehaviour
{
    [SerializeField] private Dropdown _ageDropdown;
    [SerializeField] private GameObject _lastRegistryStep;
    [SerializeField] private GameObject _nextRegistryStep;

    public int GetAge()
    {
        // Index 0 yields age 6, so index 3 yields 9.
        return _ageDropdown.value + 6;
    }

    public void ResetStep()
    {
        _ageDropdown.value = 0;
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
