/// <summary>
/// An avatar's pair of colours, skin first and eyes second.
/// </summary>
public class SkinAndEyeColors<T1, T2>
{
    public T1 SkinColor;
    public T2 EyeColor;

    public SkinAndEyeColors(T1 skinColor, T2 eyeColor)
    {
        SkinColor = skinColor;
        EyeColor = eyeColor;
    }
}
