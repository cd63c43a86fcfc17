/*
 * Names two origins: Command is zero and Data is implicitly one.
 */
namespace RemotelyOS.Basic.Enums
{
    public enum Origin
    {
        Command = 0,

        Data
    }
}
