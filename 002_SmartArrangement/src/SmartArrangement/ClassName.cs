namespace SmartArrangement
{
    /// <summary>
    /// The object classes of the database; a graph's classname is the lower-case name.
    /// </summary>
    public enum ClassName
    {
        BIKE,
        CAR,
        CHAIR
    }
}
