// What the bus driver does when he comes out: the tutorial step or the final cut scene he plays, if any.
public enum DriverState
{
    None,
    Tutorial1,
    Tutorial2,
    Tutorial3,
    Tutorial4,
    FinalCutScene
}
