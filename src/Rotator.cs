using UnityEngine;

public class Rotator : MonoBehaviour
{
    public Vector3 rotationVector;
    // Update is called once per frame
    void Update()
    {
        // Applied once per frame, so the spin speed depends on frame rate.
        transform.Rotate(rotationVector);
    }
}
