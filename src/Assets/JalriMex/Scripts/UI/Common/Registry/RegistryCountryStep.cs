/*
 * Registry step for choosing a country. `Start` asks the server for countries, and `OnEnable`
 * subscribes to the success and failure events. On success, the dropdown is refilled and
 * `countryList` is stored. `onCountryChanged` keeps `countryIndex` in line with the dropdown.
 * `NextRegistryStep` either opens the next step or, for a country without states, registers the
 * user at once through `RegistryManager`.
 */
using System.Collections.Generic;
using Gallanix.ServerComms;
using TelneRen.Utils;
using UnityEngine;
using UnityEngine.UI;

public class RegistryCountryStep : MonoBehaviour
{
    [HideInInspector]
    public List<DBCountry> countryList;
    [SerializeField]
    private Dropdown _countryDropdown;
    [SerializeField]
    private GameObject _lastRegistryStep;
    [SerializeField]
    private GameObject _nextRegistryStep;
    [SerializeField]
    private RegistryManager _registryManager;

    [HideInInspector]
    public int countryIndex;

    private void Start()
    {
        MonoSingleton<ServerCommsManager>.Instance.RequestCountries();
    }
    
    private void OnEnable()
    {
        // Handlers are attached only if the singleton exists at enable time; a response raised
        // while this step is disabled is not received.
        if (MonoSingleton<ServerCommsManager>.Instance != null)
        {
            MonoSingleton<ServerCommsManager>.Instance.OnRequestCountriesSuccess += OnRequestCountriesSuccess;
            MonoSingleton<ServerCommsManager>.Instance.OnRequestCountriesFailed += GenericErrorEvent;
        }
    }

    private void OnDisable()
    {
        if (MonoSingleton<ServerCommsManager>.Instance != null)
        {
            MonoSingleton<ServerCommsManager>.Instance.OnRequestCountriesSuccess -= OnRequestCountriesSuccess;
            MonoSingleton<ServerCommsManager>.Instance.OnRequestCountriesFailed -= GenericErrorEvent;
        }
    }

    public void ResetStep()
    {
        _countryDropdown.value = 0;
    }


    private void GenericErrorEvent(object sender, ResponseErrorArgs args)
    {
        Debug.Log("Error: " + args.ErrorCode + " Message: " + args.ErrorMessage);
    }

    private void OnRequestCountriesSuccess(object sender, CountryArgs args)
    {
        _countryDropdown.ClearOptions();

        foreach (DBCountry country in args.CountryList)
        {
            _countryDropdown.options.Add(new Dropdown.OptionData(country.Name));
        }

        // An empty list leaves `countryIndex` at its previous value.
        if (args.CountryList.Count > 0)
        {
            countryIndex = 0;
        }

        countryList = args.CountryList;
        // Setting a Dropdown to its current value raises no event, so the value is moved by one
        // and then restored. This makes onValueChanged listeners fire and refreshes the caption
        // with the new options.
        int currentValue = _countryDropdown.value;
       
        //activar el evento al pasar true -> false -> true 
        _countryDropdown.value = _countryDropdown.value + 1;
        _countryDropdown.value = currentValue; 

        _countryDropdown.interactable = true;
        if(!MonoSingleton<ConnectivityManager>.Instance.IsConnected())
        {
            // When offline, this preselects the option at index 23 of the freshly loaded list.
            _countryDropdown.value = 23;
        }
    }

    public void onCountryChanged(Dropdown target)
    {
        countryIndex = target.value;
        Debug.Log("country  " + countryIndex);
    }

    public int GetCountryID()
    {
        // Requires `countryList` to be loaded and `countryIndex` to be within its range.
        return countryList[countryIndex].CountryId;
    }

    public void LastRegistryStep()
    {
        _lastRegistryStep.SetActive(true);
        gameObject.SetActive(false);
    }

    public void NextRegistryStep()
    {
        // A country with no states skips the remaining steps and calls `RegisterUser` directly.
        if(countryList[countryIndex].States.Count > 0)
        {
            _nextRegistryStep.SetActive(true);
        }
        else
        {
            _registryManager.RegisterUser();
        }
        gameObject.SetActive(false);
    }
}
