/*
 * Nine relation kinds, numbered from PARALLEL at 0 to NONE at 8.
 */
namespace SmartArrangement
{
    public enum MutualRelation
    {
        PARALLEL = 0,
        COPLANAR,
        CONTAINER,
        ONOBJECT,
        REPETITION,
        SYMMETRY,
        JOINT,
        HEIGHTPRESERVE,
        NONE
    }
}
