using UnityEngine;

// Shows one of its sections and hides the others; -1 hides them all.
public class SectionSelector : MonoBehaviour
{
    [SerializeField] private GameObject[] sections;
    [SerializeField] private int activeSectionIndex;

    public int ActiveSectionIndex
    {
        get { return activeSectionIndex; }
        set
        {
            activeSectionIndex = value;
            for (int i = 0; i < sections.Length; i++)
            {
                sections[i].SetActive(i == value);
            }
        }
    }
}
