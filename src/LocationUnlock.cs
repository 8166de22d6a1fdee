/// <summary>
/// Holds one location's unlock requirements, cloth IDs, localization key and gem reward.
/// EMPTY_LOCATION is a shared placeholder whose Location is "EMPTY".
/// </summary>
public class LocationUnlock
{
	public static LocationUnlock EMPTY_LOCATION = new LocationUnlock() {Location = "EMPTY"};

	public TierID TierReq;
	public string LetterReq;
	public int StarReq;
	public string Location;
	public string FemaleClothID;
	public string MaleClothID;
	public string LocKey;
	public Reward GemReward;
}
