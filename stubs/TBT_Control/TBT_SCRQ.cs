/*
 * Stand-in for the TBT_Control BIOS interface, which forces the Thunderbolt controller's power
 * through the BIOS and can't be had here. It holds only the members that Detect calls; a real
 * machine uses the real interface in its place.
 */
namespace TBT_Control
{
    public class TBT_SCRQ
    {
        public enum SCRQ_Command
        {
            QUERY_SCRQ,
            QUERY_TBT_FORCE_PWR,
            QUERY_PDCRESET,
            TBT_FORCE_PWR_ON,
            TBT_FORCE_PWR_OFF
        }

        /// <summary>
        /// Sends a command to the BIOS. Every query answers supported (neither 0 nor 0x80000000),
        /// and both power commands are accepted.
        /// </summary>
        public uint TbtIoControl(SCRQ_Command command)
        {
            return 1;
        }
    }
}
