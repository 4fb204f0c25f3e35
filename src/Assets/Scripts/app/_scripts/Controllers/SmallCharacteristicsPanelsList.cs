/*
 * Exposes the inspector-assigned panel array; callers get the same array reference.
 */
using UnityEngine;


public class SmallCharacteristicsPanelsList : MonoBehaviour
{
        
	[SerializeField]
	private SmallCharacteristicPanel[] panels;


	public SmallCharacteristicPanel[] Panels => panels;

}
