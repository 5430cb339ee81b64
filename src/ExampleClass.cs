/*
 * Sets Unity's global frame-rate target to 60 when this component wakes.
 */
using UnityEngine;

public class ExampleClass : MonoBehaviour
{
	void Awake() {
		Application.targetFrameRate = 60;
	}
}    
