/*
 * Five constraint kinds; None comes first, so it is the default.
 */
namespace SmartArrangement
{
    public enum ErgonomicConstraintType
    {
        None,
        Height,
        Width,
        Angle,
        Ground
    }
}
