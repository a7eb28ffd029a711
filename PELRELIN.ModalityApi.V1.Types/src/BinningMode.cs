namespace PELRELIN.ModalityApi.V1.Types
{
    /// <summary>
    /// Default is unbinned, Super is binned.
    /// </summary>
    public enum BinningMode
    {
        Default,
        Super
    }
}
