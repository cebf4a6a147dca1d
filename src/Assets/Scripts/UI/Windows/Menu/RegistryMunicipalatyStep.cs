/*
 * Fills the municipality dropdown of the registration flow for the country and state chosen in the
 * two earlier steps, read from their countryIndex and stateIndex. When connected it asks the
 * server for the state's postal codes and fills the list from the success event. Offline it uses a
 * table from state name to municipality names, parsed from a bundled JSON resource. The chosen
 * index is tracked through onCitieChanged and read back by GetCity.
 */
using System.Collections;
using Gallanix.ServerComms;
using TelneRen.SimpleJSON;
using TelneRen.Utils;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Manages registry preferences
/// </summary>
public class RegistryMunicipalatyStep : MonoBehaviour
{
	//---------------------------------------------------------------------------//
	// PUBLIC VARIABLES
	//---------------------------------------------------------------------------//

	#region PUBLIC VARIABLES

	[SerializeField]
	private RegistryCountryStep _countrySteps;
	[SerializeField]
	private RegistryStateStep _stateSteps;

	[SerializeField]
	private Dropdown _citiesDropdown = null;
	#endregion // PUBLIC VARIABLES

	//---------------------------------------------------------------------------//
	// PRIVATE VARIABLES
	//---------------------------------------------------------------------------//

	#region PRIVATE VARIABLES

	[SerializeField]
	private GameObject _lastRegistryStep;
	[SerializeField]
	private GameObject _nextRegistryStep;

	/// <summary>
	/// Index of the chosen option, set by onCitieChanged; GetCity reads the option text at this
	/// index.
	/// </summary>
	private int citieIndex = 0;

	/// <summary>
	/// Offline lookup from state name to municipality names, built by LoadTownsCoroutine; it stays
	/// null until that load has run.
	/// </summary>
	private System.Collections.Generic.Dictionary<string,System.Collections.Generic.List<string>> localTownDict;
	#endregion // PRIVATE VARIABLES

	//---------------------------------------------------------------------------//
	// SYSTEM METHODS
	//---------------------------------------------------------------------------//

	#region SYSTEM METHODS

	private void OnEnable()
	{
		if (MonoSingleton<ServerCommsManager>.Instance != null)
		{
			MonoSingleton<ServerCommsManager>.Instance.OnRequestPostalCodesSuccess +=
				OnRequestPostalCodeSuccess;
			MonoSingleton<ServerCommsManager>.Instance.OnRequestPostalCodesFailed +=
				GenericErrorEvent;
		}
		// The table is built only when it is missing and there is no connection. The coroutine
		// then calls InitializeCitiesDropdown itself, so both branches end in filling the
		// dropdown.
		if (localTownDict == null && !MonoSingleton<ConnectivityManager>.Instance.IsConnected())
		{
			StartCoroutine(LoadTownsCoroutine());
		}
		else
		{
			InitializeCitiesDropdown();
		}
	}

	private void OnDisable()
	{
		if (MonoSingleton<ServerCommsManager>.Instance != null)
		{
			MonoSingleton<ServerCommsManager>.Instance.OnRequestPostalCodesSuccess -=
				OnRequestPostalCodeSuccess;
			MonoSingleton<ServerCommsManager>.Instance.OnRequestPostalCodesFailed -=
				GenericErrorEvent;
		}
	}

	public void ResetStep()
	{
		_citiesDropdown.value = 0;
	}
	#endregion // SYSTEM METHODS

	//---------------------------------------------------------------------------//
	// DELEGATE METHODS
	//---------------------------------------------------------------------------//

	#region DELEGATE METHODS

	private void OnRequestPostalCodeSuccess(object sender, PostalCodeArgs args)
	{
		// Options are rebuilt in the order the server lists postal codes, one entry per code, so a
		// municipality listed under several codes appears more than once.
		_citiesDropdown.ClearOptions();
		foreach (DBPostalCode postalCode in args.PostalCodeList)
		{
			_citiesDropdown.options.Add(new Dropdown.OptionData()
			{
				text = postalCode.MunicipalityName
			});
		}

		// Bumping the value and setting it back makes the dropdown register a change, so its
		// caption is redrawn for the new options while the index ends where it started.
		int currentValue = _citiesDropdown.value;
		_citiesDropdown.value++;
		_citiesDropdown.value = currentValue;
		_citiesDropdown.interactable = true;

	}

	private void GenericErrorEvent(object sender, ResponseErrorArgs args)
	{
		Debug.Log("Error: " + args.ErrorCode + " Message: " + args.ErrorMessage);
	}
	#endregion // DELEGATE METHODS

	//---------------------------------------------------------------------------//
	// PUBLIC METHODS
	//---------------------------------------------------------------------------//

	#region PUBLIC METHODS

	public void InitializeCitiesDropdown()
	{
		// Any exception while resolving the state, such as an index past the end of a list, is
		// swallowed, and the method then does nothing.
		int stateId = -1;
		bool exceptionCatch = false;
		try
		{
			stateId = _countrySteps.countryList[_countrySteps.countryIndex].States[_stateSteps.stateIndex].StateId;
			Debug.Log("Selected State Id: " + stateId);
		}
		catch
		{
			exceptionCatch = true;
		}

		if (!exceptionCatch)
		{
			if (MonoSingleton<ConnectivityManager>.Instance.IsConnected())
			{
				// The first argument is passed as -1; the result comes back through
				// OnRequestPostalCodeSuccess.
				MonoSingleton<ServerCommsManager>.Instance.RequestPostalCodes(-1, stateId);
			}
			else
			{
				_citiesDropdown.ClearOptions();
				string state = _countrySteps.countryList[_countrySteps.countryIndex].States[_stateSteps.stateIndex].Name;
				// The offline table is keyed by state name, not id. With no table, or no entry for
				// the state, the dropdown stays empty and is disabled.
				if(localTownDict != null && localTownDict.ContainsKey(state)){
					foreach (string citie in localTownDict[state])
					{
						_citiesDropdown.options.Add(new Dropdown.OptionData()
							{
								text = citie
							});
					}
					int currentValue = _citiesDropdown.value;
					_citiesDropdown.value++;
					_citiesDropdown.value = currentValue;
					_citiesDropdown.interactable = true;
				}
				else
				{
					_citiesDropdown.interactable = false;
				}
			}
		}
	}

	public void onCitieChanged(Dropdown target)
	{
		citieIndex = target.value;
	}

	public string GetCity()
	{
		// Returns null when the chosen country has no states; otherwise returns the text of the
		// option at citieIndex.
		if (_countrySteps.countryList[_countrySteps.countryIndex].States.Count > 0)
		{
			return _citiesDropdown.options[citieIndex].text;
		}

		return null;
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
	#endregion // PUBLIC METHODS

	//---------------------------------------------------------------------------//
	// HELPER METHODS
	//---------------------------------------------------------------------------//
	#region HELPER METHODS
		IEnumerator LoadTownsCoroutine()
		{
			// Runs to completion before its first yield, so the table is full when
			// InitializeCitiesDropdown is called.
			localTownDict = new System.Collections.Generic.Dictionary<string,System.Collections.Generic.List<string>>();
            var townJson = Resources.Load<TextAsset>("DB/towntypes_lookup");
			var townNodeJson = JSONNode.Parse(townJson.text);
			var townArrJson = townNodeJson["towntypes_lookup"].AsArray;

			for (int i = 0; i < townArrJson.Count; ++i)
            {
                // Each row adds its municipio value to the list for its d_estado value, in file
                // order, and creates the list on the first row of a state; repeated names are
                // kept.
                string state = townArrJson[i]["d_estado"];
                if (localTownDict.ContainsKey(state))
				{
					localTownDict[state].Add(townArrJson[i]["municipio"]);
				}
				else
				{
					localTownDict.Add(state, new System.Collections.Generic.List<string> { townArrJson[i]["municipio"] });
				}
            }
			InitializeCitiesDropdown();
			yield return null;
		}
	#endregion // HELPER METHODS
}
