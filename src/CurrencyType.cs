/// <summary>
/// Two currency kinds: Energy is zero and HardCurrency is one.
/// </summary>
public enum CurrencyType {

	Energy,
	HardCurrency

}
