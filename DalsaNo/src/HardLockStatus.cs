namespace DalsaNo
{
    /// <summary>
    /// The key runtime's status codes, as HardLockWrapper.check() answers them; any other code is a
    /// failure.
    /// </summary>
    public enum HardLockStatus
    {
        OK = 0
    }
}
