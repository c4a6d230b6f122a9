using UnityEngine;

public static class GameManagerInstance
{
    /// <summary>
    /// Set by GameManager.Start; null until the base scene has started.
    /// </summary>
    public static GameManager gameManager;
}
