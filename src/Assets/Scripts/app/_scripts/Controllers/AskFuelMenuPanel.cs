/*
 * Shows one friend as a checkable row: Init stores the friend, marks it checked and fills in the
 * name and picture, and each button press flips the state and raises Clicked with the new value.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


public class AskFuelMenuPanel : MonoBehaviour
{

	[SerializeField]
	private Image checkboxImage;

	[SerializeField]
	private SectionSelector checkboxSelector;

	[SerializeField]
	private Button button;

	[SerializeField]
	private TextV2 textFriendName;

	[SerializeField]
	private FbUserPicture fbUserPicture;

	private bool isChecked = false;

	/// <summary>
	/// An empty default handler lets Clicked be raised without a null check.
	/// </summary>
	public event Action<bool> Clicked = isChecked => { };


	public bool IsChecked
	{
		get => isChecked;
		set { SetChecked(value); }
	}

	public FbFriend Friend { get; private set; }


	void Awake()
	{
		button.onClick.AddListener(OnButtonClicked);
	}

	public void Init(FbFriend friend)
	{
		Friend = friend;
		SetChecked(true);

		textFriendName.text = friend.Name;

		fbUserPicture.Init(friend.Id);
	}


	private void SetChecked(bool isChecked)
	{
		this.isChecked = isChecked;
		checkboxSelector.ActiveSectionIndex = isChecked ? 0 : 1;
	}

	private void OnButtonClicked() 
	{
		SetChecked(!isChecked);
		Clicked(isChecked);
	}

}
