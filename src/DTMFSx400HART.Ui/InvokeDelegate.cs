namespace DTMFSx400HART.Ui
{
    /// <summary>
    /// Defines invoke delegate
    /// </summary>
    internal delegate void InvokeDelegate();
}
