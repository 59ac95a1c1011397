/*
 * Loads the "Main" scene in single mode when this wakes in any other scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class UIRoot : MonoBehaviour 
{
	private void Awake()
	{
		if ( SceneManager.GetActiveScene().name != "Main" )
		{
			SceneManager.LoadScene( "Main", LoadSceneMode.Single );
		}
	}
}
