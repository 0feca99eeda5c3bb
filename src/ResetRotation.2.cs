/*
 * Holds the object's world rotation at identity, once at start and again every frame.
 */
using UnityEngine;

public class ResetRotation : MonoBehaviour {
    protected void Start() {
        transform.rotation = Quaternion.identity;
    }
    protected void Update() {
        transform.rotation = Quaternion.identity;
    }
}
