/// <summary>
/// Generic pair made of a string key and a value of type T.
/// </summary>
public interface IKeyValuePair<T>
{
	string GetKey();
	T GetValue();
}
