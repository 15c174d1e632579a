/// <summary>
/// Five SKU modes; GLOBAL is zero, so it is the default.
/// </summary>
public enum SKUMode
{
	GLOBAL,
	USA,
	UK,
	INDIA,
	ROTW
}
