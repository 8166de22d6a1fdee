/*
 * Records one purchase (amount, currency and reason) and flattens it into string pairs;
 * GameService builds one for each successful buy and publishes it on Spend.
 */
using System;
using Big;

public class FundsSpent {
    public BigDouble amount;
    public CurrencyType currency;
    public String SpendType;

    public FundsSpent(BigDouble a, CurrencyType ct, string reason) {
        amount = a;
        currency = ct;
        SpendType = reason;
    }

    public System.Collections.Generic.Dictionary<string, string> asDictionary() {
        System.Collections.Generic.Dictionary<string, string> results =
            new System.Collections.Generic.Dictionary<string, string>();

        // If any step throws, pairs added before it stay and an Error entry holding the message is
        // added.
        try {
            results.Add("Amount", amount.ToString());
            results.Add("Currency", currency.ToString());
            results.Add("SpendType", SpendType);
        } catch (Exception e) {

            results.Add("Error", e.Message);
        }

        return results;
    }
}
