/*
 * Binds the player's name, resources and level to UI text. Start registers this object as the
 * manager that DBmanager's setters refresh, and returns to scene 0 when no one is logged in.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameManager : MonoBehaviour
{
    public TMP_Text usernameTxt;

    public TMP_Text[] coinsTxt;
    public TMP_Text[] gemsTxt;
    public TMP_Text metalTxt;
    public TMP_Text oxygenTxt;

    public TMP_Text levelTxt;
    public Slider levelSlider;

    // Start is called before the first frame update
    void Start()
    {
        // Assigned before the login check, because DBmanager's setters call RefreshData through
        // this reference.
        GameManagerInstance.gameManager = this;
        if (!DBmanager.LoggedIn)
        {
            SceneManager.LoadScene(0);
            return;
        }

        usernameTxt.text = DBmanager.username;
        RefreshData();
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// The coins and gems arrays let one value feed several labels.
    /// </summary>
    public void RefreshData()
    {
        foreach (var item in coinsTxt)
        {
            item.text = DBmanager.Coins.ToString();
        }
        foreach (var item in gemsTxt)
        {
            item.text = DBmanager.Gems.ToString();
        }
        metalTxt.text = DBmanager.Metal.ToString();
        oxygenTxt.text = DBmanager.Oxygen.ToString();


        levelTxt.text = Mathf.CeilToInt(DBmanager.Level).ToString();
        var levelBetweenValue = DBmanager.Level - Mathf.FloorToInt(DBmanager.Level);
        // Shows the fractional part of the level, clamped to at least 0.1. A level of 1.58 shows
        // "2" with the bar at 0.58.
        levelSlider.value = Mathf.Clamp(levelBetweenValue, 0.1f, 1);
    }
}
