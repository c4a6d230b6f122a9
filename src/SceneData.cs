/*
 * Stores one SceneDataHolder reference in a static field, which stays null until something assigns
 * it.
 */
using UnityEngine;

public static class SceneData
{
    public static SceneDataHolder holder;
}
