/*
 * Builds the state dropdown from the states of the country selected in RegistryCountryStep each
 * time the step is enabled. The chosen index is kept in the public stateIndex, which other steps
 * read, and GetStateID maps it to the state's id.
 */
using Gallanix.ServerComms;
using TelneRen.Utils;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Manages registry preferences
/// </summary>
public class RegistryStateStep : MonoBehaviour
{
	//---------------------------------------------------------------------------//
	// PUBLIC VARIABLES
	//---------------------------------------------------------------------------//

	#region PUBLIC VARIABLES

	[SerializeField]
	private RegistryCountryStep _countrySteps;

	[SerializeField]
	private Dropdown _stateDropdown = null;

	/// <summary>
	/// Index into the selected country's States list, hidden from the Inspector because it is set
	/// at runtime.
	/// </summary>
	[HideInInspector]
	public int stateIndex = 0;
	#endregion // PUBLIC VARIABLES

	//---------------------------------------------------------------------------//
	// PRIVATE VARIABLES
	//---------------------------------------------------------------------------//

	#region PRIVATE VARIABLES

	[SerializeField]
	private GameObject _lastRegistryStep;
	[SerializeField]
	private GameObject _nextRegistryStep;
	#endregion // PRIVATE VARIABLES

	//---------------------------------------------------------------------------//
	// SYSTEM METHODS
	//---------------------------------------------------------------------------//

	#region SYSTEM METHODS

	private void OnEnable()
	{
		InitializeStateDropdown();
	}

	public void ResetStep()
	{
		_stateDropdown.value = 0;
	}
	#endregion // SYSTEM METHODS

	//---------------------------------------------------------------------------//
	// PUBLIC METHODS
	//---------------------------------------------------------------------------//

	#region PUBLIC METHODS

	public void InitializeStateDropdown()
	{
		_stateDropdown.ClearOptions();

		// When the country has states, the list starts at the first entry and onStateChanged is
		// called directly, so stateIndex resets to 0 in step with the dropdown.
		if (_countrySteps.countryList[_countrySteps.countryIndex].States.Count > 0)
		{
			_stateDropdown.interactable = true;
			foreach (DBState state in _countrySteps.countryList[_countrySteps.countryIndex].States)
			{
				_stateDropdown.options.Add(new Dropdown.OptionData()
				{
					text = state.Name
				});
			}
			_stateDropdown.value = 0;
			// RefreshShownValue updates the caption, because setting value to 0 when it is already
			// 0 would not.
			_stateDropdown.RefreshShownValue();
			onStateChanged(_stateDropdown);
		}
		else
		{
			// A country without states gets a single localized placeholder entry and a disabled
			// dropdown; stateIndex is left as it was.
			_stateDropdown.options.Add(new Dropdown.OptionData()
				{
					text = ScriptLocalization.Get("REGISTRY/Registry/SELECT_A_COUNTRY")
				});
			_stateDropdown.interactable = false;
			_stateDropdown.value = 0;
			_stateDropdown.RefreshShownValue();
		}
	}

	public void onStateChanged(Dropdown target)
	{
		stateIndex = target.value;
	}

	public int GetStateID()
	{
		// Returns -1 when the chosen country has no states.
		if (_countrySteps.countryList[_countrySteps.countryIndex].States.Count > 0)
		{
			return _countrySteps.countryList[_countrySteps.countryIndex].States[stateIndex].StateId;
		}

		return -1;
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
}
