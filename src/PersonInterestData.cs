/*
 * Per-object settings for how the person character reacts on meeting this object. They cover
 * whether he may pick it up or stack other objects on it, the front text bubble and an optional
 * back side with their subtitle terms, and the audio for showing, flipping and hiding the bubble.
 * Holds data only: nothing in this class reads these fields.
 */
using UnityEngine;

public class PersonInterestData : MonoBehaviour
{
	[Tooltip("Whether or not person can pick this item up and put it on his head")]
	public bool m_canBePickedUp;
	[Tooltip("Whether or not person can place other object on top of this object")]
	public bool m_canHaveObjectsPutOn;
	[Tooltip("What texture person should display when he encounters this object")]
	public Texture m_textBubbleTexture;
	[Tooltip("The subtitle translation term for the texture")]
	public string m_translationTerm;
	[Tooltip("Should person always respond to this object with the text buble, if false person has a chance of using one of his generic responses")]
	public bool m_alwaysUseTextBubbleTexture;
	[Tooltip("Whether or not there is a backside to the text bubble person shows")]
	public bool m_doFlip = true;
	[Tooltip("The texture for the backside of the text bubble")]
	public Texture m_textBubbleBackTexture;
	[Tooltip("The subtitle translation term for the back side's texture")]
	public string m_backTranslationTerm;
	[Tooltip("The audio event to play when person encounters the object and displays his text bubble")]
	public AudioEventData m_interestAudioEventData;
	[Tooltip("The audio event to play when the text bubble flips and reveals the backside")]
	public AudioEventData m_flipAudioEventData;
	[Tooltip("The audio event to play when the text bubble goes away")]
	public AudioEventData m_hideAudioEventData;
}
