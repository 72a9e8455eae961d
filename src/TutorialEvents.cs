/*
 * Tutorial step numbers as GameAnalytics.TutorialEvent takes them (1 to 17), and the level numbers
 * the tutorial events report.
 */
public enum TutorialEvents {
	TutorialStart = 1,
}

public enum LevelPath {
	LevelType01 = 1,
}
