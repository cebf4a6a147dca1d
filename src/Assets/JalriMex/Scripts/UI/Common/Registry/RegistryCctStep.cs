/*
 * Registry step that holds the CCT text field and picks its back target from whether the chosen
 * country has states.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class RegistryCctStep : MonoBehaviour
{
    [SerializeField] private TextField _cctField;
    [SerializeField] private RegistryCountryStep _countrySteps;

    [SerializeField] private GameObject _lastRegistryStep;
    [SerializeField] private GameObject _altLastRegistryStep;

    public void ResetStep()
    {
        _cctField.field.text = String.Empty;
        _cctField.Init();
    }

    public string GetCct()
    {
        return _cctField.field.text;
    }

    public void LastRegistryStep()
    {
        // This uses the country step's stored list and index. A country with states goes back to
        // `_lastRegistryStep`, and one without goes back to `_altLastRegistryStep`.
        if (_countrySteps.countryList[_countrySteps.countryIndex].States.Count > 0)
        {
            _lastRegistryStep.SetActive(true);
        }
        else
        {
            _altLastRegistryStep.SetActive(true);
        }

        gameObject.SetActive(false);
    }

    public void NextRegistryStep()
    {
        // Only hides this step; no other step is activated here.
        gameObject.SetActive(false);
    }
}
