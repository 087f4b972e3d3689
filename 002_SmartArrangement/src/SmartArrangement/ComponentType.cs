/*
 * Two component kinds: Meta is numbered 0 and Sub is 1.
 */
namespace SmartArrangement
{
    public enum ComponentType
    {
        Meta = 0, 
        Sub
    }
}
