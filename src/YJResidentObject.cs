using UnityEngine;

/// <summary>
/// YJResidentObject.
/// </summary>
public class YJResidentObject : MonoBehaviour
{
	/// <summary>
	/// Awake this instance.
	/// </summary>
	private void Awake()
	{
		// Passing the component keeps its whole GameObject alive across scene loads.
		DontDestroyOnLoad(this);
	}
}
