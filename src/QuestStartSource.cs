/// <summary>
/// Where a quest level was started from (sent to analytics by name).
/// </summary>
public enum QuestStartSource {
	DIY,
	GetCoins,
	FunArea,
	Gallery,
	Notification,
	Success,
	Retry
}
