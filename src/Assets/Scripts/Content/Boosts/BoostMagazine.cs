// The store of boosts whose state a BoostEffect describes itself by.
public class BoostMagazine
{
}
