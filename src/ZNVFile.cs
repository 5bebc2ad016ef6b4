namespace Communications
{
    /// <summary>
    /// Project file (.znv) to download to an operator interface.
    /// </summary>
    internal class ZNVFile
    {
    }
}
