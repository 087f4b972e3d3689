/*
 * Four modes, numbered from AXISALIGNED at 0 to NONE at 3.
 */
namespace SmartArrangement
{
    public enum ProxyConstrutionMode
    {
        AXISALIGNED = 0,
        SPECIFYHEIGHT,
        OTHERS,
        NONE
    }
}
