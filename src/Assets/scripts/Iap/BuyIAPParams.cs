/*
 * Holds an in-app purchase's real price, its currency and the item name.
 */
using UnityEngine;

public class BuyIAPParams
{
    public decimal Real_amount;
    public string Real_currency;
    public string Item_name;
}
