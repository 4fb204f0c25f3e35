/*
 * Base for inbox list entries; InboxMenu checks PanelType before casting to a subclass.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class InboxMenuPanel : MonoBehaviour
{
	public enum PanelTypeEnum
	{
		Fuel,
	}

	public abstract PanelTypeEnum PanelType { get; }
}
