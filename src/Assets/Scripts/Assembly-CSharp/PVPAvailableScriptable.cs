/*
 * Adds no members: all behaviour comes from CommonBundleScriptableMenu, so it only acts as a
 * separate type.
 */
using UnityEngine;

public class PVPAvailableScriptable : CommonBundleScriptableMenu
{
}
