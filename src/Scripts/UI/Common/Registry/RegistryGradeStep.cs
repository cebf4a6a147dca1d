/*
 * Registry step that turns a school-year dropdown into a grade number.
 */
using UnityEngine;
using UnityEngine.UI;

public class RegistryGradeStep : MonoBehaviour
{
    [SerializeField] private Dropdown _schoolYearDropdown;
    [SerializeField] private GameObject _lastRegistryStep;
    [SerializeField] private GameObject _nextRegistryStep;

    public int GetGrade()
    {
        // The last option maps to -1, and every other option returns its index. With 7 options,
        // index 6 gives -1 and index 2 gives 2.
        return _schoolYearDropdown.value >= _schoolYearDropdown.options.Count -1 ? -1 : _schoolYearDropdown.value;
    }

    public void ResetStep()
    {
        _schoolYearDropdown.value = 0;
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
