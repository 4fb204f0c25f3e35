// The flames of a burning unit: played once on the unit, then gone.
public class FxBurning : AnimatedBattleFx
{
}
