/// <summary>
/// Sections timed by AppTimer.
/// </summary>
public enum TimerSection {
	questTime,
	createTime
}
