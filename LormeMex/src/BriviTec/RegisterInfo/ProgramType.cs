namespace BriviTec.RegisterInfo
{
    /// <summary>
    /// Kind of copy: free, or one of the licence types (compared by name with the licence lists).
    /// </summary>
    public enum ProgramType
    {
        Free,
        Charge,
        Gifts,
        Giveaway
    }
}
