/*
 * Parses a booster code written as a type name, the letter X, then a multiplier. NOT_IMPLEMENTED
 * is the neutral booster, with type none and multiplier 1.
 */
using System;

public class Booster
{
    public BoosterType Type;
    public float Multiplier;


    public static Booster NOT_IMPLEMENTED = new Booster
    {
        Type = BoosterType.none,
        Multiplier = 1,
    };

    public static Booster parseBooster(string raw)
    {

        // Splitting on X puts the type name at index 0 and the multiplier text at index 1.
        var spl = raw.Split("X".ToCharArray());
        var t = spl.asCustom(0, toBoosterType, spl.toError<BoosterType>());
        var m = spl.asFloat(1, spl.toError<float>());
        return new Booster()
        {
            Type = t,
            Multiplier = m,
        };
    }
    public static BoosterType toBoosterType(string raw)
    {
        // Enum.Parse here is case-sensitive and throws for a name that BoosterType does not
        // define.
        return (BoosterType)Enum.Parse(typeof(BoosterType), raw);

    }
}
