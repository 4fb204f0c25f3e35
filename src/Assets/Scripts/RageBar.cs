/*
 * Subclasses WaterBar without changes, so it behaves exactly as a WaterBar.
 */
using UnityEngine;

public class RageBar : WaterBar {

}
