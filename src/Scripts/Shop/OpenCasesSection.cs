/*
 * Builds two case panels in Awake, the left one for Shop_Box1 and the right one for LegBox. Each
 * panel's open click is forwarded with its box type through ButtonOpenClicked. Toggling info on
 * one panel closes the balloons of every other panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class OpenCasesSection : MonoBehaviour
{
	[SerializeField]
	private PrefabInstance leftCasePanelInstance;

	[SerializeField]
	private PrefabInstance rightCasePanelInstance;

	private List<CasePanel> panels = new List<CasePanel>();

	/// <summary>
	/// Must be assigned before any open button is clicked, because it is invoked without a null
	/// check.
	/// </summary>
	public Action<Shop.Box> ButtonOpenClicked { get; set; }

	private void Awake()
	{
		panels.Add(InitBoxPanel(leftCasePanelInstance, Shop.Box.Shop_Box1));
		panels.Add(InitBoxPanel(rightCasePanelInstance, Shop.Box.LegBox));
	}

	private CasePanel InitBoxPanel(PrefabInstance prefabInstance, Shop.Box boxType)
	{
		CasePanel instance = prefabInstance.GetInstance<CasePanel>();
		instance.Init(boxType);
		instance.ButtonOpenClicked = delegate
		{
			// boxType is captured for each call, so every panel reports its own box type.
			ButtonOpenClicked(boxType);
		};
		instance.ToggleInfoClicked = OnToggleInfoClicked;
		return instance;
	}

	private void OnToggleInfoClicked(CasePanel panel)
	{
		foreach (CasePanel panel2 in panels)
		{
			if (panel2 != panel)
			{
				panel2.CloseAllBalloons();
			}
		}
	}

	public Image GetBoxImage(Shop.Box boxType)
	{
		// First throws InvalidOperationException for a box type no panel was built with.
		CasePanel casePanel = panels.First((CasePanel p) => p.BoxType == boxType);
		return casePanel.ImageBox;
	}

	public void CloseAllBalloons()
	{
		foreach (CasePanel panel in panels)
		{
			panel.CloseAllBalloons();
		}
	}
}
