// Stand-in for Obi (cloth simulation): the components and the calls src/ makes; no simulation runs.
using UnityEngine;

namespace Obi
{
	/// <summary>A simulated cloth. Headless there is no simulation back end, so it is never supported.</summary>
	public class ObiCloth : MonoBehaviour
	{
		public static bool IsSupported()
		{
			return false;
		}

		/// <summary>The cloth quality the game keeps in PlayerPrefs ("WorkingClothSimQuality").</summary>
		public static int GetQuality()
		{
			return PlayerPrefs.GetInt("WorkingClothSimQuality", 1);
		}

		/// <summary>Applies a quality (-1: the stored one) to the solver; nothing to apply here.</summary>
		public static void UpdateSolverSettings(ObiSolver solver, int quality)
		{
		}

		/// <summary>Builds the particles from the mesh; nothing to build here.</summary>
		public void TriggerGeneration()
		{
		}
	}

	/// <summary>Steps the simulation of its actors.</summary>
	public class ObiSolver : MonoBehaviour
	{
	}

	/// <summary>Keeps cloth particles near the skinned mesh.</summary>
	public class ObiSkinConstraints : MonoBehaviour
	{
	}

	/// <summary>Keeps cloth particles at their rest distances.</summary>
	public class ObiDistanceConstraints : MonoBehaviour
	{
	}
}
