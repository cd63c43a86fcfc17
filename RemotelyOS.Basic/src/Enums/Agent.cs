/*
 * Names two agent roles: Client is zero and Slave is implicitly one.
 */
namespace RemotelyOS.Basic.Enums
{
    public enum Agent
    {
        Client = 0,

        Slave
    }
}
