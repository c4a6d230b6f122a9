/*
 * Shows context buttons and submenus for whichever building is selected. It reacts to Selector's
 * change event by showing or hiding the upgrade, info, collect and two special buttons according
 * to the selected building data, and it closes both submenus. The upgrade menu compares the next
 * level's price with DBmanager.Coins and fills stat rows from the current level. Upgrading calls
 * the building's Upgrade and then rebuilds that menu. Every handler reads the selection from
 * Selector rather than keeping its own copy.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
public class SelectedItemMenu : MonoBehaviour
{
    public Text nameTxt;
    public Button upgradeMenuBtn, infoBtn;
    public CollectBtn collectBtn;
    public Button joinHallBtn, repairRocketsBtn;

    [Header("info menu")]
    public GameObject infoMenu;
    public TMP_Text descriptionTxt;


    [Header("upgrade menu")]
    public GameObject upgradeMenu;
    /// <summary>
    /// Each child is one stat row: its first child holds the name text and its second holds the
    /// value text.
    /// </summary>
    public Transform upgrade_statParent;
    public Button upgradeBtn;

    /// <summary>
    /// The selection is compared with these two assets to decide whether the join-hall or
    /// repair-rockets button shows.
    /// </summary>
    [Header("Special buildings")]
    public BuildingData mainHall;
    public BuildingData rocketRepair;



    // Start is called before the first frame update
    void Start()
    {
        // OnDestroy removes this listener, so the event does not keep calling into a destroyed
        // menu.
        Selector.OnSelectedChanged.AddListener(OnSelectionChanged);

        upgradeMenuBtn.onClick.AddListener(OnUpgradeMenuClicked);
        infoBtn.onClick.AddListener(OnInfoClicked);
        upgradeBtn.onClick.AddListener(OnUpgrade);
        collectBtn.btn.onClick.AddListener(OnCollect);
    }

    void OnDestroy()
    {
        Selector.OnSelectedChanged.RemoveListener(OnSelectionChanged);
    }

    void OnSelectionChanged()
    {
        if (Selector.selectedBuilding != null)
        {
            infoBtn.gameObject.SetActive(true);

            // A building with a single level has nothing to upgrade to, so its upgrade button is
            // hidden.
            if (Selector.selectedData.levels.Count <= 1)
            {
                upgradeMenuBtn.gameObject.SetActive(false);
            }
            else
            {
                upgradeMenuBtn.gameObject.SetActive(true);
            }

            if (Selector.selectedData.collectable)
            {
                collectBtn.gameObject.SetActive(true);
                Debug.Log("Last collected : "+Selector.selectedBuilding.lastCollected);
                // The production rate is looked up by the current level, so productinoRates needs
                // one entry for each level the building can reach.
                collectBtn.Set(Selector.selectedData.buildingName, Selector.selectedBuilding.lastCollected, Selector.selectedData.productinoRates[Selector.selectedBuilding.curLevel], Selector.selectedData.resourceType);
            }
            else
            {
                collectBtn.gameObject.SetActive(false);
            }

            joinHallBtn.gameObject.SetActive(Selector.selectedData == mainHall);
            repairRocketsBtn.gameObject.SetActive(Selector.selectedData == rocketRepair);
        }
        else
        {
            upgradeMenuBtn.gameObject.SetActive(false);
            infoBtn.gameObject.SetActive(false);
            collectBtn.gameObject.SetActive(false);
            joinHallBtn.gameObject.SetActive(false);
            repairRocketsBtn.gameObject.SetActive(false);
        }
        // Both submenus close on any selection change, including a change to no selection, so
        // neither can keep showing an earlier building's data.
        upgradeMenu.SetActive(false);
        infoMenu.SetActive(false);
    }

    void OnUpgradeMenuClicked()
    {
        upgradeMenu.SetActive(true);

        // For example, with 3 levels the indices run from 0 to 2; at curLevel 1 the button shows
        // the price of levels[2], and at curLevel 2 it shows MAX.
        if (Selector.selectedBuilding.curLevel < Selector.selectedData.levels.Count - 1)
        {
            // The comparison is strict, so a price equal to the coin count leaves the button
            // disabled.
            upgradeBtn.interactable = Selector.selectedData.levels[Selector.selectedBuilding.curLevel + 1].price < DBmanager.Coins;
            upgradeBtn.GetComponentInChildren<TMP_Text>().text = Selector.selectedData.levels[Selector.selectedBuilding.curLevel + 1].price.ToString();
        }
        else
        {
            upgradeBtn.interactable = false;
            upgradeBtn.GetComponentInChildren<TMP_Text>().text = "MAX!";
            Debug.Log("Already max");
        }


        // The rows list the current level's stats, not the next level's.
        List<BuildingStat> _stats = Selector.selectedBuilding.buildingData.levels[Selector.selectedBuilding.curLevel].stats;
        // Rows beyond the stat count are hidden, so a building with fewer stats hides the rows
        // left over from a previous building.
        for (int i = 0; i < upgrade_statParent.childCount; i++)
        {
            bool _isSlotUsed = i < _stats.Count;
            upgrade_statParent.GetChild(i).gameObject.SetActive(_isSlotUsed);
            if (_isSlotUsed)
            {
                upgrade_statParent.GetChild(i).GetChild(0).GetComponent<TMP_Text>().text = _stats[i].name;
                upgrade_statParent.GetChild(i).GetChild(1).GetComponent<TMP_Text>().text = _stats[i].value;
            }
        }

        // When there are more stats than rows, the extra stats are not shown and only this error
        // is logged.
        if (upgrade_statParent.childCount < _stats.Count)
        {
            Debug.LogError("Please add another slot for stats in upgrade menu.\nSlots not enough for " + Selector.selectedBuilding.buildingData.name + " , " + upgrade_statParent.childCount + " slots for " + _stats.Count + " stats");
        }
    }

    void OnUpgrade()
    {
        // The button is disabled before upgrading, and the refresh that follows works out again
        // whether the new next level is affordable.
        upgradeBtn.interactable = false;
        Selector.selectedBuilding.Upgrade();

        OnUpgradeMenuClicked();
    }

    void OnInfoClicked()
    {
        Debug.Log("Opening Info Menu for : " + Selector.selectedBuilding.buildingData.name);
        infoMenu.SetActive(true);
        descriptionTxt.text = Selector.selectedBuilding.buildingData.description;
    }

    void OnCollect()
    {
        Debug.Log("Collecting from : "+Selector.selectedData.buildingName);
    }
}
