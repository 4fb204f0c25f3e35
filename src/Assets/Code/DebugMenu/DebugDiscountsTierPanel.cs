using UnityEngine;
using UnityEngine.UI;

// A tier of shop bundle discounts in the debug discounts menu.
public class DebugDiscountsTierPanel : MonoBehaviour
{
	[SerializeField] private ScrollRect scroll;
	[SerializeField] private Image bg;
	[SerializeField] private Text title;

	public ScrollRect Scroll { get { return scroll; } }

	public Image Bg { get { return bg; } }

	public Text Title { get { return title; } }

	public int TierID { get; set; }
}
