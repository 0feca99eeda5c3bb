/*
 * Forces world rotation to identity at start and every frame, so the object never inherits its
 * parent's turning.
 */
using UnityEngine;

public class ResetRotation : MonoBehaviour {
    protected void Start()
    {
        transform.rotation = Quaternion.identity;
    }
    protected void Update()
    {
        transform.rotation = Quaternion.identity;
    }
}
