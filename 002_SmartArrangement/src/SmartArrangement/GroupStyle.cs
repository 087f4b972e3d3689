/*
 * A single group style, None, which is also the default value.
 */
namespace SmartArrangement
{
    public enum GroupStyle
    {
        None
    }
}
