/*
 * Shows the total earned stars, refreshing on enable and on each star-total change while enabled.
 * The event's old and new values are ignored in favour of a fresh read.
 */
using UnityEngine;
using UnityEngine.UI;

public class StarBar : MonoBehaviour
{
	[SerializeField]
	private TextV2 stars;
	
	private void OnEnable()
	{
		UpdateBar();
		MissionsStorage.Instance.TotalEarnedStarsChanged += OnTotalEarnedStarsChanged;
	}
	
	private void OnDisable()
	{
		MissionsStorage.Instance.TotalEarnedStarsChanged -= OnTotalEarnedStarsChanged;
	}
	
	private void OnTotalEarnedStarsChanged(int oldTotalStars, int newTotalStars)
	{
		UpdateBar();
	}
	
	private void UpdateBar()
	{
		stars.text = MissionsStorage.Instance.GetTotalEarnedStars().ToString();
	}
}
