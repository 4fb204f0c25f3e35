using UnityEngine;

// A car standing on a mission's battlefield: tapped once, it opens and the mission remembers it as opened.
public class Van : MonoBehaviour
{
	[SerializeField] private GameObject closedState;
	[SerializeField] private GameObject openedState;

	private MissionInfo mission;

	public bool IsOpened { get; private set; }

	public void Init(bool isOpened, MissionInfo mission)
	{
		this.mission = mission;
		SetOpened(isOpened);
	}

	private void OnMouseUpAsButton()
	{
		if (IsOpened)
		{
			return;
		}

		SetOpened(true);
		MissionsStorage.Instance.GetMissionData(mission.Id, true).OpenedCars.Add(name);
	}

	private void SetOpened(bool isOpened)
	{
		IsOpened = isOpened;
		closedState.SetActive(!isOpened);
		openedState.SetActive(isOpened);
	}
}
