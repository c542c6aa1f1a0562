using System;

namespace altavel.Enums
{
    /// <summary>
    /// Running state on site. The default value zero is IS_DCM, not IS_UNK, so an unset field reads
    /// as decommissioned.
    /// </summary>
    public enum RunningStatus
    {
        IS_DCM, // Decomissioned - Unplugged from current site and its unavailable. It may be storaged somewhere 
        IS_DEL, // Decomissioned - Obsolete but still in use somewhere
        IS_PLA, // Planned - Planned for current site
        IS_RUN, // Running
        IS_SHT, // Shutdown - Currently plugged on site, but switched-off
        IS_SPS, // Suspended
        IS_SBY, // Stand By - Spare Part / On stock 
        IS_UNK  // Unknown - No running status yet
    }
}
