/*
 * An empty subclass that gives time box data its own CommonBundleScriptableMenu type.
 */
using UnityEngine;

public class TimeBoxesScriptable : CommonBundleScriptableMenu
{
}
