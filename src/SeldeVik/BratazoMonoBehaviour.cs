using UnityEngine;

namespace SeldeVik
{
	/// <summary>
	/// The scene component that embeds the SDK: it hands itself to the engine, which runs its
	/// coroutines and servers on it, and drives the engine every frame.
	/// </summary>
	public class BratazoMonoBehaviour : MonoBehaviour
	{
		void Start()
		{
			BratazoEngine.instance.Start(this);
		}

		void Update()
		{
			BratazoEngine.instance.Update();
		}
	}
}
