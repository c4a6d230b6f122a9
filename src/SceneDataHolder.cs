/*
 * Publishes itself as SceneData.holder in Awake, before any Start runs.
 */
using UnityEngine;

public class SceneDataHolder : MonoBehaviour
{
    public Transform trailCollidersParent;
    private void Awake()
    {
        SceneData.holder = this;
    }
}
