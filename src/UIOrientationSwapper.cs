using UnityEngine;
using UnityEngine.Events;

using InControl;

/// <summary>
/// Helper for all UI elements to handle rebinding themselves when the device orientation changes
/// </summary>
public class UIOrientationSwapper : MonoBehaviour, IDeviceOrientationHandler 
{
	[Tooltip("Degrees to rotate the ui panel when changing to portrait orientation")]
	public float m_portraitRotation = 90.0f;

	[Tooltip("Whether or not the transition between orientations should be instant")]
	public bool m_alwaysInstant = false;

	[Tooltip("Whether or not this panel is currently in landscape mode")]
	public bool m_isLandscapeMode = true;

	[Tooltip("Additional callbacks to invoke when transitioning to portrait orientation")]
	public UnityEvent m_onSwapToPortrait;
	
	[Tooltip("Additional callbacks to invoke when transitioning to landscape orientation")]
	public UnityEvent m_onSwapToLandscape;

	[Tooltip("Additional callbacks to invoke while transitioning between orientations, passes in the t value representing the lerp position between landscape and portrait")]
	public OrientationTransitionEvent m_onTransition;

	[System.Serializable]
	public class OrientationTransitionEvent : UnityEvent<float> {}

	private RectTransform m_rectTrans;
	private Vector2 m_portraitSizeDelta = Vector2.zero;
	private int m_transitionTweenId = -1;

	/// <summary>
	/// Swaps the rect and scale to portrait function
	/// </summary>
	/// <param name="optInstant">Whether or not the transition should be instant regardless of m_alwaysInstant</param>
	public void SwapToPortrait(bool optInstant = false)
	{
		if ( m_isLandscapeMode == false )
		{
			return;
		}

		m_isLandscapeMode = false;
		// Any running tween is cancelled so a reverse swap mid-transition doesn't fight it.
		LeanTween.cancel( gameObject, m_transitionTweenId );

		if ( m_rectTrans == null )
		{
			m_rectTrans = transform as RectTransform;

			// This is computed once, from the rect at the first swap. For example, a 1920x1080
			// rect gives 840, and a sizeDelta of (-840, 840) makes the panel 1080x1920, so the
			// rotated panel covers the same area.
			float orientSwitchAmount = m_rectTrans.rect.width - m_rectTrans.rect.height;
			m_portraitSizeDelta = new Vector2( -orientSwitchAmount, orientSwitchAmount );
		}

		if ( m_alwaysInstant || optInstant || gameObject.activeInHierarchy == false )
		{
			// A 180 degree turn keeps width and height on the same axes, so the size isn't
			// swapped.
			if ( m_portraitRotation != 180.0f )
			{
				m_rectTrans.sizeDelta = m_portraitSizeDelta;
			}
			
			transform.localRotation = Quaternion.Euler( 0.0f, 0.0f, m_portraitRotation );
			
			OnPortaitComplete();
		}
		else
		{
			m_transitionTweenId = LeanTween.value( gameObject, 0.0f, 1.0f, 0.5f )
					.setOnUpdate( Transition )
					.setEase( LeanTweenType.easeInOutSine )
					.setOnComplete( OnPortaitComplete ).uniqueId;
		}
	}
	
	/// <summary>
	/// Callback executed when the portrait transition is complete
	/// NOTE: Could conceivably never execute if the object is disabled before we get into portrait mode
	/// </summary>
	protected void OnPortaitComplete()
	{
		if ( m_onSwapToPortrait != null )
		{
			m_onSwapToPortrait.Invoke();
		}
	}

	/// <summary>
	/// Swaps to landscape orientation
	/// </summary>
	/// <param name="optInstant">If set to <c>true</c> always instant.</param>
	public void SwapToLandscape(bool optInstant = false )
	{
		if ( m_isLandscapeMode == true )
		{
			return;
		}

		m_isLandscapeMode = true;
		LeanTween.cancel( gameObject, m_transitionTweenId );

		if ( m_rectTrans == null )
		{
			m_rectTrans = transform as RectTransform;
			
			float orientSwitchAmount = m_rectTrans.rect.width - m_rectTrans.rect.height;
			m_portraitSizeDelta = new Vector2( -orientSwitchAmount, orientSwitchAmount );
		}

		if ( m_alwaysInstant || optInstant || gameObject.activeInHierarchy == false )
		{
			RectTransform rectTrans = transform as RectTransform;
			rectTrans.sizeDelta = Vector2.zero;

			transform.localRotation = Quaternion.identity;

			OnLandscapeComplete();
		}
		else
		{			
			// Runs Transition from 1 back to 0, reversing the portrait lerp.
			m_transitionTweenId = LeanTween.value( gameObject, 1.0f, 0.0f, 0.5f )
					.setOnUpdate( Transition )
					.setEase( LeanTweenType.easeInOutSine )
					.setOnComplete( OnLandscapeComplete ).uniqueId;
		}
	}
	
	/// <summary>
	/// Callback executed when the landscape transition is completed
	/// NOTE: Could conceivably never execute if the object is disabled before we get into landscape mode
	/// </summary>
	protected void OnLandscapeComplete()
	{
		if ( m_onSwapToLandscape != null )
		{
			m_onSwapToLandscape.Invoke();
		}
	}

	protected void Transition( float value )
	{
		if ( m_portraitRotation != 180.0f )
		{
			m_rectTrans.sizeDelta = Vector2.Lerp( Vector2.zero, m_portraitSizeDelta, value );
		}
		
		// For example, a value of 0.5 with the default 90 degrees gives 45 degrees.
		transform.localRotation = Quaternion.Euler( 0.0f, 0.0f, m_portraitRotation * value );
		
		if ( m_onTransition != null )
		{
			m_onTransition.Invoke( value );
		}
	}
}
