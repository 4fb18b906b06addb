using UnityEngine;

/// <summary>
/// Both Unity callbacks are empty, so the component does nothing.
/// </summary>
public class MobileAutoScreenRotation : MonoBehaviour
{

	// Use this for initialization
	void Start ()
    {
    }

    // Update is called once per frame
    void Update ()
    {
	}
}
