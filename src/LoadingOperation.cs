/// <summary>
/// Tags a pending load with its kind and a free-text reason.
/// </summary>
public class LoadingOperation {
	public enum Operation { PLAYFAB = 0, FACEBOOK = 1, PURCHASE = 2 };

	public Operation Op;
	public string Reason;

	public LoadingOperation(Operation o, string reason) {
		Op = o;
		Reason = reason;
	}
}
