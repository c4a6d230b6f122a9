/*
 * Shop panel that shows the selected item, enables buying only when the player can afford it, and
 * spends coins and gems to add the item to the inventory.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ItemShop : MonoBehaviour
{
    public InventoryItem selectedItem;
    public Image itemImage;
    public TMP_Text itemTxt, levelTxt, statTxt, priceTxt, gemTxt;
    public Button buyBtn;
    void Start()
    {
        SelectShopItem(selectedItem);
    }

    public void SelectShopItem(InventoryItem selected)
    {
        selectedItem = selected;
        if (selectedItem == null)
        {
            Debug.LogError("Null shop item selected, Please check this");
            return;
        }
        itemImage.sprite = selectedItem.image;
        itemTxt.text = selectedItem.itemName;
        statTxt.text = selectedItem.stat+"";
        priceTxt.text = selectedItem.price + "";
        gemTxt.text = selectedItem.gems + "";
        // Needs both coins and gems to cover the price.
        buyBtn.interactable = selectedItem.price <= DBmanager.Coins && selectedItem.gems <= DBmanager.Gems;
    }

    public async void BuySelected()
    {
        if(selectedItem == null){
            Debug.LogError("Cant buy, No item is selected");
            return;
        }
        buyBtn.interactable = false;
        // SetCoins is awaited and lowers coins locally at once. SetGems and AddInventoryItem
        // return void and finish later, so SelectShopItem re-checks affordability against whatever
        // values hold at that moment.
        await DBmanager.SetCoins(DBmanager.Coins - selectedItem.price);
        DBmanager.SetGems(DBmanager.Gems - selectedItem.gems);
        DBmanager.AddInventoryItem(selectedItem);
        SelectShopItem(selectedItem);
    }
}
