/*
 * Holds a battle participant's energy, its turn-limited value modifiers and a single timed status,
 * and animates the avatar with DOTween when a status starts or ends. Energy is clamped between 0
 * and energyToWin whenever it is set or added. Modifiers are keyed by ID and expire through
 * AdvanceModifierTrack. Status turns are only counted down by AdvanceStatusTrack, and ending the
 * status is left to RemoveCurrentStatus. Awake must run before any hidden status so the starting
 * height is known.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TelneRen.Utils;

namespace Gallanix.BattleSystem
{
	public class Character : OptimizedGameObject 
	{
		public float			energyToWin;
		public Image			avatar;
		public Color			avatarColor;

		public Status			currentStatus		= Status.NORMAL;
		public int				currentStatusRemainingTurns = 0;

		private Dictionary<string, Modifier>	_modifierDict;

		protected float currentEnergy;
		private float 	startingYPos;

		/// <summary>
		/// When set in the inspector, the next Update hides the avatar for one turn and clears the
		/// flag.
		/// </summary>
		public bool triggerHiddenStatus = false;

		public Dictionary<string, Modifier> ModifierDict 
		{
			get 
			{ 
				if ( _modifierDict == null )
				{
					_modifierDict = new Dictionary<string, Modifier>();
				}
					
				return _modifierDict; 
			}
			set{ _modifierDict = value; }
		}

		protected void Awake()
		{
			avatar.color	= avatarColor;
			// Stored so RemoveHiddenStatus can return the avatar to this height after hiding moves
			// it 350 units down.
			startingYPos	= avatar.rectTransform.anchoredPosition.y;
		}

		void Update()
		{
			if ( triggerHiddenStatus )
			{
				ApplyHiddenStatus(1);
				triggerHiddenStatus = false;
			}
		}

		/// <summary>
		/// Resets the character to the initial values.
		/// </summary>
		public virtual void ResetValues()
		{
			currentEnergy = 0;
			ModifierDict.Clear();
			RemoveCurrentStatus();
		}

		public void AddEnergy( float amount )
		{
			currentEnergy += amount;
			// With energyToWin 100, adding 30 to 90 gives 100, and a negative amount never takes
			// energy below 0.
			currentEnergy = Mathf.Clamp( currentEnergy, 0, energyToWin );
		}

		public void SetEnergy( float amount )
		{
			currentEnergy = amount;
			currentEnergy = Mathf.Clamp( currentEnergy, 0, energyToWin );
		}

		public float GetEnergyProgress()
		{
			return currentEnergy / energyToWin;
		}

		public float GetCurrentEnergy()
		{
			return currentEnergy;
		}

		/// <summary>
		/// Applies each modifier to the running value in turn, so order matters: 10 with Add 5 then
		/// Multiply 0.8 gives 12, and a Substitute discards everything applied before it. The
		/// values are copied to a list before the loop.
		/// </summary>
		public float ApplyModifiersToValue( float value )
		{
			foreach ( Modifier modifier in new List<Modifier>( ModifierDict.Values ) )
			{
				switch( modifier.type )
				{
				case Modifier.ModifierType.Add:
					value += modifier.value;
					break;
				case Modifier.ModifierType.Substract:
					value -= modifier.value;
					break;
				case Modifier.ModifierType.Multiply:
					value *= modifier.value;
					break;
				case Modifier.ModifierType.Divide:
					value /= modifier.value;
					break;
				case Modifier.ModifierType.Substitute:
					value = modifier.value;
					break;
				}
			}

			return value;
		}

		/// <summary>
		/// A modifier with an existing ID replaces the old one, so adding it again resets its value
		/// and turn count instead of stacking.
		/// </summary>
		public void AddModifier( Modifier modifier )
		{
			Debug.Log( string.Format( "Adding Modifier {0} [{1}] of {2} to {3}", modifier.ID, modifier.type, modifier.value, name ) );
			if ( ModifierDict.ContainsKey( modifier.ID ) )
			{
				ModifierDict[modifier.ID] = modifier;
			}
			else
			{
				ModifierDict.Add( modifier.ID, modifier );
			}
		}

		/// <summary>
		/// Iterates a copy so expired modifiers can be removed inside the loop. A modifier added
		/// with 1 turn is gone after one call with the default step.
		/// </summary>
		public void AdvanceModifierTrack( int turns = 1 )
		{
			foreach ( Modifier modifier in new List<Modifier>( ModifierDict.Values ) )
			{
				modifier.turns -= turns;
				if ( modifier.turns <= 0 )
				{
					ModifierDict.Remove( modifier.ID );
				}
				else
				{
					ModifierDict[modifier.ID] = modifier;
				}
			}
		}

		public void AdvanceStatusTrack( int turns = 1 )
		{
			// Only counts down; the status stays active, even at zero or below, until
			// RemoveCurrentStatus is called.
			currentStatusRemainingTurns -= turns;
		}

		/// <summary>
		/// Applies a given status for the given number of turns.
		/// </summary>
		public void ApplyStatus( Status status, int turns )
		{
			switch( status )
			{
				case Status.CRYING:
					ApplyCryingStatus( turns );
					break;
				case Status.HIDDEN:
					ApplyHiddenStatus( turns );
					break;
		
			}
		}

		/// <summary>
		/// NORMAL has no case, so calling this without a status changes nothing.
		/// </summary>
		public void RemoveCurrentStatus()
		{
			switch( currentStatus )
			{
			case Status.CRYING:
				RemoveCryingStatus();
				break;
			case Status.HIDDEN:
				RemoveHiddenStatus();
				break;
			}
		}

		protected virtual void ApplyCryingStatus( int turns )
		{
			CryingShakeEffect();

			avatar.DOColor( Color.blue, 2f );

			currentStatus 				= Status.CRYING;
			currentStatusRemainingTurns = turns;
		}

		public virtual void CryingShakeEffect()
		{
			avatar.rectTransform.DOShakePosition( 1f, 20, 100 );
		}

		protected virtual void RemoveCryingStatus()
		{
			currentStatus = Status.NORMAL;
			// The status returns to NORMAL at once, while the colour fade and the bounces play on
			// for about a second.
			StartCoroutine( RemoveCryingStatusCoroutine() );
		}

		private IEnumerator RemoveCryingStatusCoroutine()
		{
			avatar.DOColor( avatarColor, 1f );

			// Two yoyo bounces: up 100 and back over 0.7 s, then up 25 and back over 0.35 s.
			var bounceTime = 0.35f;
			avatar.rectTransform.DOLocalMoveY( avatar.rectTransform.localPosition.y + 100f, bounceTime ).SetLoops(2, LoopType.Yoyo).SetEase(Ease.OutCirc);
			yield return new WaitForSeconds( bounceTime * 2f );
			bounceTime = bounceTime / 2f;

			avatar.rectTransform.DOLocalMoveY( avatar.rectTransform.localPosition.y + 25f, bounceTime ).SetLoops(2, LoopType.Yoyo).SetEase(Ease.OutSine);
			yield return new WaitForSeconds( bounceTime * 2f );
		}

		private void ApplyHiddenStatus( int turns )
		{
			avatar.rectTransform.DOAnchorPosY( startingYPos - 350, 1f, false ).SetEase( Ease.InBack );

			currentStatus 				= Status.HIDDEN;
			currentStatusRemainingTurns = turns;
		}

		private void RemoveHiddenStatus()
		{
			avatar.rectTransform.DOAnchorPosY( startingYPos, 1f, false ).SetEase( Ease.OutBack );
			currentStatus = Status.NORMAL;
		}

		public enum Status
		{
			NORMAL,
			CRYING,
			HIDDEN
		}
	}
}
