// The zombie of the first tutorial: it waits at the road until the player has hired a unit, then fights as any zombie.
public class TutorialZombieBehaviour : ZombieBehaviour
{
    protected override bool NeedWalk()
    {
        return GameController.Instance.UnitRegister.HumanUnitHired && base.NeedWalk();
    }
}
