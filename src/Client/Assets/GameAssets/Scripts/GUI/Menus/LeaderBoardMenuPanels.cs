/*
 * Creates a pool of 201 hidden leaderboard rows once and fills them from WeeklyEventManager.Top on
 * each Init. The last row, index 200, is kept for the current player when they have attempts but
 * no top position. Both Init and OnDisable hide every row first, so stale rows never remain.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

internal class LeaderBoardMenuPanels : MonoBehaviour
{
	[SerializeField]
	private LeaderBoardPanel prefabPanel;

	[SerializeField]
	private VerticalLayoutGroup panelsGroup;

	private List<LeaderBoardPanel> panels = new List<LeaderBoardPanel>();

	private void Awake()
	{
		// i <= 200 creates 201 rows; Init expects Top to fit in indices 0..199, leaving index 200
		// for the player's own row.
		for (int i = 0; i <= 200; i++)
		{
			LeaderBoardPanel leaderBoardPanel = Object.Instantiate(prefabPanel, panelsGroup.transform);
			leaderBoardPanel.gameObject.SetActive(false);
			panels.Add(leaderBoardPanel);
		}
	}

	public void Init()
	{
		Reset();
		int num = ((WeeklyEventManager.Instance.Top != null) ? WeeklyEventManager.Instance.Top.Length : 0);
		for (int i = 0; i < num; i++)
		{
			LeaderBoardPanel leaderBoardPanel = panels[i];
			WeeklyEventManager.TopListPlayer topListPlayer = WeeklyEventManager.Instance.Top[i];
			// CurrentPlayerTopPosition is 1-based, so row i matches when i + 1 equals it; 0 means
			// the player is not in the list.
			bool isItCurrentPlayer = i + 1 == WeeklyEventManager.Instance.CurrentPlayerTopPosition;
			string rank = string.Empty;
			// The level text comes from the first deck entry and stays empty when the deck is
			// empty.
			if (topListPlayer.Deck.Length > 0)
			{
				rank = topListPlayer.Deck[0].ToString();
			}
			leaderBoardPanel.Init(isItCurrentPlayer, i, topListPlayer.Nick, rank, topListPlayer.Best.ToString(), topListPlayer.Score.ToString());
		}
		if (WeeklyEventManager.Instance.CurrentPlayerTopPosition == 0 && WeeklyEventManager.Instance.Me != null && WeeklyEventManager.Instance.Me.Attempt > 0)
		{
			// Index -1 makes the row show ". . ." instead of a position and ignore deck button
			// clicks.
			panels[200].Init(true, -1, Leaderboards.LeaderboardService.Instance.GameCenterPlayerAlias, RankStorage.Instance.PlayerLevel.ToString(), WeeklyEventManager.Instance.Me.Best.ToString(), WeeklyEventManager.Instance.Me.Total.ToString());
		}
	}

	private void OnDisable()
	{
		Reset();
	}

	private void Reset()
	{
		for (int i = 0; i <= 200; i++)
		{
			panels[i].gameObject.SetActive(false);
		}
	}
}
