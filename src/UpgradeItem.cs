/*
 * One purchasable upgrade: a booster, its price and a slot number.
 */
using Big;

public class UpgradeItem
{
    public Booster booster;
    public BigDouble price;
    public int slot;

    public static UpgradeItem NOT_IMPLEMENTED =
        new UpgradeItem { booster = Booster.NOT_IMPLEMENTED, price = 0, slot = 0 };
}
