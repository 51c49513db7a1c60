/*
 * Empty MonoBehaviour component with only an explicit public parameterless constructor.
 */
using UnityEngine;

public class SamsungAdListener : MonoBehaviour {
			public SamsungAdListener () {}
 }
