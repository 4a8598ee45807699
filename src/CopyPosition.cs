/*
 * Makes this object follow the source transform on the chosen axes, applied at Start and again
 * each LateUpdate, after ordinary Update movement has run that frame.
 */
using UnityEngine;

public class CopyPosition : MonoBehaviour {
    public Transform source;

    public bool copyX = true;
    public bool copyY = true;
    public bool copyZ = true;

    public void Start() {
        Copy();
    }

    public void LateUpdate() {
        Copy();
    }

    public void Copy() {
        var pos = transform.position;
        var p = source.transform.position;

        if (copyX)
            pos.x = p.x;
        if (copyY)
            pos.y = p.y;
        if (copyZ)
            pos.z = p.z;

        transform.position = pos;
    }
}
