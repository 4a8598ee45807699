/// <summary>
/// What the app is showing: the main menu, or the fun area (a quest or the creator).
/// </summary>
public enum AppState {
	Menu,
	Fun
}
