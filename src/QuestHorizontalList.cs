using UnityEngine;
using UnityEngine.UI;

public class QuestHorizontalList : MonoBehaviour
{
	protected RectTransform rtScroll;
	protected RectTransform rtList;
	protected HorizontalLayoutGroup hlgList;
	protected float origSpacing;

	private bool ready = false;

	public float maxWidth = 610;
	/// <summary>
	/// Zero or negative turns off the two-item spacing.
	/// </summary>
	public float spaceForTwo = -1; // mandatory slots, we want some more space between

	public void Awake()
	{
		rtScroll = GetComponent<RectTransform>();
		rtList = transform.GetChild(0).GetComponent<RectTransform>();
		hlgList = rtList.GetComponent<HorizontalLayoutGroup>();
		origSpacing = hlgList.spacing;
		ready = true;
	}

	public void OnEnable()
	{
		// Make sure that our list starts at 0 position.
		// This is relevant because of the way the list matches
		// the container width and does not show the edges.
		Vector2 pos = rtList.anchoredPosition;
		pos.x = 0;
		rtList.anchoredPosition = pos;
	}

	public void FixList()
	{
		// This function may be called before awake, so check.
		if(!ready)
			return;

		// Reset the spacing to the original.
		hlgList.spacing = origSpacing;

		// Check if we want to adjust the spacing depending on active children.
		if(spaceForTwo > 0)
		{
			int activeCount = 0;
			foreach(Transform tr in hlgList.transform)
			{
				if(tr.gameObject.activeSelf)
					activeCount++;
			}

			// Only exactly two active children get the wider spacing; any other count keeps the
			// original.
			if(activeCount == 2)
				hlgList.spacing = spaceForTwo;
		}

		// Force the recalculation of the children positions.
		Canvas.ForceUpdateCanvases();

		// Now resize the scroll rect to just accommodate the elements.
		Vector2 delta = rtScroll.sizeDelta;
		// Scroll view shrinks to the list width but never exceeds maxWidth, e.g. list 400 gives
		// 400, list 800 gives 610.
		delta.x = Mathf.Min(maxWidth, rtList.rect.width);
		rtScroll.sizeDelta = delta;
	}
}
