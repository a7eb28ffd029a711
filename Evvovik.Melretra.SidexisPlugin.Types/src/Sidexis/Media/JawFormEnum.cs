namespace Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Media
{
    /// <summary>
    /// Cast by number from the V6 enum of the same name.
    /// </summary>
    public enum JawFormEnum
    {
        Regular = 0,
        Pointed = 1,
        Angular = 2
    }
}
