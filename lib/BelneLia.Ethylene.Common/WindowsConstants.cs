namespace BelneLia.Ethylene.Common
{
    /// <summary>
    /// Windows message numbers.
    /// </summary>
    public static class WindowsConstants
    {
        public const int WM_CLOSE = 0x0010;
    }
}
