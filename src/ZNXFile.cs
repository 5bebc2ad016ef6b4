namespace Communications
{
    /// <summary>
    /// Project file (.znx) to download to an operator interface.
    /// </summary>
    internal class ZNXFile
    {
    }
}
