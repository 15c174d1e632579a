/// <summary>
/// The title banners that SwooshScript shows over the core loop.
/// </summary>
public enum TitleState {

	Objectives,
	ObjectivesCompleted,
	ObjectivesFailed,
	LevelObjectives = Objectives,
	LetsDance,
	DressBoosters,
	Shuffle

}
