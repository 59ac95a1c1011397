using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;
using System.IO;

/// <summary>
/// Button that takes a screen shot of the scene
/// </summary>
public class ScreenshotButton : BaseButton {
	[Tooltip("Image component to show a preview of the screenshot that was taken")]
	public RawImage m_previewImage;
	[Tooltip("Text component used to display the file path of the screen shot image on device")]
	public Text m_debugText;

	protected Texture2D m_previewTexture;
	protected MaskableGraphic[] m_graphics;


	void Awake ()
	{
		// The preview buffer is sized to the screen at Awake, so a later resolution change is not
		// picked up.
		m_previewTexture = new Texture2D(Screen.width, Screen.height);

		m_previewImage.gameObject.SetActive(false);

		m_graphics = GetComponentsInChildren<MaskableGraphic>();

		GameplayEventManager.Register(GameplayEventId.TakeScreenshot, TakeScreenShot);

		// The event is registered before the object is hidden, so captures can still be triggered
		// while it is inactive.
		gameObject.SetActive(false);
	}

	/// <summary>
	/// This is called when the MonoBehaviour will be destroyed.
	/// </summary>
	void OnDestroy()
	{
		GameplayEventManager.Unregister(GameplayEventId.TakeScreenshot, TakeScreenShot);
	}

	/// <summary>
	/// Takes a screen shot when the button is tapped.
	/// </summary>
	/// <param name="inputPos"></param>
	public override void OnTap( Vector3 inputPos )
	{
		base.OnTap(inputPos);
		TakeScreenShot();
	}

	public void TakeScreenShot(object obj = null)
	{

		// With the parent hidden, a screenshot is saved directly with no preview. Otherwise this
		// object is activated first, because a coroutine cannot start on an inactive object.
		if (!transform.parent.gameObject.activeInHierarchy)
		{
			// The timestamp has one-second resolution, so two captures within the same second
			// share a name.
			string screenShotName = string.Format("TangoWoorld-{0}.png", DateTime.Now.ToString( "yyyyMMddHHmmss"));
			
			if( Application.isMobilePlatform )
			{
				// On mobile platforms this will likely save to a shared image library
				Application.CaptureScreenshot(screenShotName);
			}
			else
			{
				// On computers this saves under the persistent data path
				screenShotName = Path.Combine(Application.persistentDataPath, screenShotName);
				Application.CaptureScreenshot(screenShotName);
			}

			Debug.LogFormat("screen shot taken - {0}", screenShotName);

		}
		else
		{
			gameObject.SetActive(true);
			StartCoroutine(HandleScreenCapture());
		}
	}
	
	/// <summary>
	/// Waits for the end of the frame, takes a screenshot and shows a preview of it
	/// </summary>
	private IEnumerator HandleScreenCapture()
	{
		// This button's own graphics, the preview and the path text are hidden so they stay out of
		// the capture.
		int graphicsCount = m_graphics.Length;
		for (int i = 0; i < graphicsCount; i++)
		{
			m_graphics[i].enabled = false;
		}
		m_previewImage.gameObject.SetActive(false);
		m_debugText.gameObject.SetActive(false);

		bool wasShowingFPS = Game.Instance.m_showFPS;
		Game.Instance.m_showFPS = false;
		UIManager.Instance.HideHUD( true, true );
		Game.Instance.PlayerInputManager.m_targetingIndicator.gameObject.SetActive(false);

		// Waits until frames have finished rendering with the HUD and indicator hidden before
		// capturing.
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		string dest = Game.Instance.TakeScreenShot();
		Debug.LogFormat("screen shot taken - {0}", dest);

		m_debugText.text = Application.persistentDataPath;

		// This reads from the current render target, which holds the frame that was just captured.
		m_previewTexture.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
		m_previewTexture.Apply();
		m_previewImage.texture = m_previewTexture;

		// Undo stuff
		for (int i = 0; i < graphicsCount; i++)
		{
			m_graphics[i].enabled = true;
		}

		// The FPS flag is restored to its earlier value, but the targeting indicator is switched
		// on regardless of its earlier state.
		Game.Instance.m_showFPS = wasShowingFPS;
		UIManager.Instance.ShowHUD( true, 0f );
		Game.Instance.PlayerInputManager.m_targetingIndicator.gameObject.SetActive(true);

		m_previewImage.gameObject.SetActive(true);
		m_debugText.gameObject.SetActive(true);
	}
}
