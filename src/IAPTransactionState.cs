// The game's record of one purchase: the item bought, the store's product and its receipt.
using System;
using System.Collections.Generic;
using UnityEngine.Purchasing;

public class IAPTransactionState
{
    public IAPItem Item;
    public Product Product;
    public string ReceiptRawData;

    public Dictionary<string, string> asDictionary()
    {
        var dict = new Dictionary<string, string>();

        try
        {
            dict.Add("ProductID", Item.ProductID);
            dict.Add("Price", Product.metadata.localizedPriceString);
        }
        catch (Exception e)
        {
            dict.Add("Error", e.Message);
        }

        return dict;
    }
}
