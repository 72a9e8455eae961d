/// <summary>
/// Holds one purchase's quantity, item, price, currency and receipt as public fields; the receipt
/// is an empty string when omitted.
/// </summary>
public class StoredSwrveIAP {
    public int itemQuantity;
    public string itemPurchased;
    public double iapPrice;
    public string iapCurrency;
    public string transactionReceipt;

    public StoredSwrveIAP(int iq, string ip, double price, string currency, string receipt = "") {
        itemQuantity = iq;
        itemPurchased = ip;
        iapPrice = price;
        iapCurrency = currency;
        transactionReceipt = receipt;
    }
}
