/// <summary>
/// An avatar's pair of colours, skin first and eyes second.
/// </summary>
public class hq<T1, T2>
{
    public T1 SkinColor;
    public T2 EyeColor;

    public hq(T1 skinColor, T2 eyeColor)
    {
        SkinColor = skinColor;
        EyeColor = eyeColor;
    }
}
