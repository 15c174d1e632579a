using UnityEngine;

/// <summary>
/// Calculated data for the path of a particle
/// </summary>
public class ParticleTransitionPathData
{
    //The source world position of the particle
    public Vector3 SourcePos;
    //The target world position of the particle
    public Vector3 TargetPos;
    //The reference used data wise for this particle
    public ParticleTransitionPath Path;

    /// <summary>
    /// Get the given position of this particle along the path
    /// </summary>
    /// <param name="progress">0-1, default</param>
    /// <returns></returns>
    public Vector3 GetPosition(float progress)
    {
        switch (Path.PathType)
        {
            //arched path, highest at the midpoint
            case ParticleTransitionPath.ParticleTransitionPathType.Curved:
                {
                    // The curve remaps time to eased progress, and the arch uses the eased value,
                    // so easing also shapes the height.
                    float t = Path.FlightCurve.Evaluate(progress);
                    Vector3 dist = (TargetPos - SourcePos);
                    dist.z = 0f;
                    Vector3 hill = new Vector3(0f, 0f);
                    // The arch height scales with the distance between the two points.
                    hill.y = dist.magnitude * Path.MidFlightOffset;
                    // For example, with t at 0.5 the factor is 1 and the full arch is added; at 0
                    // or 1 it is 0, so the ends land exactly on source and target.
                    float linearAmount = (t - 0.5f) * 2;
                    float smoothedAmount = linearAmount * linearAmount ;
                    return Vector3.Lerp(SourcePos, TargetPos, t) + (hill * (1 - smoothedAmount));
                }
            //smooth straight line.
            case ParticleTransitionPath.ParticleTransitionPathType.Straight:
            default:
                // Straight paths use raw progress and ignore FlightCurve.
                return Vector3.Lerp(SourcePos, TargetPos, progress);
        }
    }
}

/// <summary>
/// Represents a given particle path, from effect to effect
/// </summary>
[System.Serializable]
public class ParticleTransitionPath
{
    /// <summary>
    /// Possible path types
    /// </summary>
    public enum ParticleTransitionPathType
    {
        Straight,
        Curved
    }

    //Form of path the particle should take to arrive at its target
    public ParticleTransitionPathType PathType;
    //Target 
    public GameObject Target;
    //For a curved path, how far to go up compared to X distance, aka the arch
    public float MidFlightOffset;
    //Sample of the path the particle should take. Most notably, used for ease type options
    public AnimationCurve FlightCurve;
}

/// <summary>
/// Associated a key to a path
/// </summary>
[System.Serializable]
public class ParticleTransitionPathRecord : IKeyValuePair<ParticleTransitionPath>
{
    //Key for the path
    public string Key;
    //path being associated
    public ParticleTransitionPath Path;

    public string GetKey()
    {
        return Key;
    }

    public ParticleTransitionPath GetValue()
    {
        return Path;
    }
}
