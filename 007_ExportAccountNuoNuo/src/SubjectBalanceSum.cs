namespace ExportAccountNuoNuo
{
    /// <summary>
    /// Base of SubjectBalance. Nothing in this code reads a member of it, so it holds none.
    /// </summary>
    class SubjectBalanceSum
    {
    }
}
