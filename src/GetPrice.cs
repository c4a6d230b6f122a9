/*
 * Subtracts a price shown in one label from a gem count shown in another and writes the result
 * back into the gem label.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class GetPrice : MonoBehaviour
{
    public TMP_Text mytext;
    public TMP_Text gemsText;
    private float gemsAmount;
    private float updatedPrice;
    private float price;



    void Start()
    {
        updatedPrice = gemsAmount - price;
    }

    // Update is called once per frame

    void Update()
    {

    }
    public void getPrice()
    {

        // Both labels must hold text that float.Parse accepts, or it throws. For example, gems
        // "50" and price "20" leave "30"; if gems are less than the price, the label is left
        // unchanged.
        if (float.Parse(gemsText.text) >= float.Parse(mytext.text))
        {
            price = float.Parse(mytext.text);
            gemsAmount = float.Parse(gemsText.text);
            updatedPrice = gemsAmount - price;
            gemsText.text = updatedPrice.ToString();
        }
        else
        {
            Debug.Log("Not enough gems");
        }
    }
}
