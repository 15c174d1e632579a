/// <summary>
/// None is 0, so a default ThreatEffect has no effect set.
/// </summary>
public enum ThreatEffectEnum
{
    None,
	RandomiseColour, //Tile 1-5 -> Randomise to a different colour
	RemoveDanceStepCharge, //Dance Tile 0 -> -1. 
	SpawnNewThreatRandomPosition, //Place a new "Threat" at a completely random position
	SpawnNewThreatAdjacent, //Place a new "Threat" near the current "Threat"
	ReduceMoves, //Moves 10 -> 9.8 (This one is continuous, so could be an annoying number.)
    DemoteNearbySpecials
}
