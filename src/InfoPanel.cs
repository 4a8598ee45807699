/*
 * Stores this panel's vertical offset span at Awake in a static shared field.
 */
using UnityEngine;
using UnityEngine.UI;

public class InfoPanel : MonoBehaviour
{
	public static float height;
	
	private void Awake ()
	{
		RectTransform rect = GetComponent<RectTransform> ();
		height = rect.offsetMax.y - rect.offsetMin.y;
	}
}
