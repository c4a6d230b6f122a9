/*
 * Shows a ladder of exp-pass rewards in which item i (counting from 0) needs level (i+1)*10 and
 * pays (i+1)*5 gems. For example, i=2 needs level 30 and pays 15 gems. It redraws on Start and on
 * every DBmanager.OnStateChanged, and unsubscribes on destroy.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ExpPass : MonoBehaviour
{
    public Transform[] items;
    public Transform itemsParent;
    /// <summary>
    /// Editor button that fills items from itemsParent's children in sibling order; that order sets
    /// each reward's level.
    /// </summary>
    [EasyButtons.Button]
    void GetItems()
    {
        items = new Transform[itemsParent.childCount];
        for (int i = 0; i < items.Length; i++)
        {
            items[i] = itemsParent.GetChild(i);
        }
    }
    void Start()
    {
        DBmanager.OnStateChanged.AddListener(RefreshData);
        RefreshData();
    }

    void OnDestroy()
    {
        DBmanager.OnStateChanged.RemoveListener(RefreshData);
    }

    private void RefreshData()
    {
        for (int i = 0; i < items.Length; i++)
        {
            // A per-iteration copy, so each click handler captures its own index.
            int curIndex = i;
            int neededLevel = (i + 1) * 10;
            Transform item = items[i];
            // Assumes the item's second child holds the label text.
            item.GetChild(1).GetComponent<TMP_Text>().text = "Reach Level " + neededLevel;
            Slider s = item.GetComponentInChildren<Slider>();
            s.GetComponentInChildren<TMP_Text>().text = DBmanager.LevelInt + " / " + neededLevel;
            s.minValue = 0;
            s.maxValue = neededLevel;
            s.value = DBmanager.LevelInt;

            item.GetComponentInChildren<Button>(true).interactable = neededLevel <= DBmanager.LevelInt;
            // Visibility changes only for reached levels: the button hides once that level is in
            // the collected list. Buttons for unreached levels keep their current visibility but
            // stay non-interactable.
            if (neededLevel <= DBmanager.LevelInt)
                item.GetComponentInChildren<Button>(true).gameObject.SetActive(!DBmanager.ExpPassCollected.Contains(neededLevel));

            // Clears old handlers first, so repeated refreshes do not stack several collections on
            // one click.
            item.GetComponentInChildren<Button>(true)?.onClick.RemoveAllListeners();
            item.GetComponentInChildren<Button>(true)?.onClick.AddListener(() => CollectExpPass(curIndex));

        }
    }

    private void CollectExpPass(int i)
    {
        Debug.Log("Collecting Exp Pass (index: "+i+")");
        int neededLevel = (i + 1) * 10;
        int gems = (i + 1) * 5;
        // Re-checks the level requirement because the handler can still be invoked.
        if(neededLevel > DBmanager.LevelInt)
        {
            Debug.LogError("Cannot collect, Not enough XP, This should be illegal");
            return;
        }
        DBmanager.AddCollectedExpPass(neededLevel);
        DBmanager.SetGems(DBmanager.Gems + gems);
        // Without the includeInactive flag, this finds only an active button.
        items[i].GetComponentInChildren<Button>().gameObject.SetActive(false);
    }
}
