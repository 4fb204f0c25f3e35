/*
 * Asset pairing the corn farm event's set battle resources with its barricade positions, both
 * assigned in the inspector and exposed read-only.
 */
using UnityEngine;

namespace PRILEVIO.WeeklyEvent.Battle
{
    public class CornFarmResourcesScriptable : ScriptableObject
    {
        [SerializeField] SetBattleResourcesScriptable resources;
        [SerializeField] BarricadePositions positions;

        public SetBattleResourcesScriptable Resources
        {
            get
            {
                return resources;
            }
        }

        public BarricadePositions Positions
        {
            get
            {
                return positions;
            }
        }
    }
}
