/*
 * Converts status codes into display names. Site status codes are three-letter strings, while
 * running statuses are RunningStatus values that can be mapped both to text and back. Any input
 * the switches do not cover falls through to a fixed result instead of throwing.
 */
using altavel.Enums;

namespace altavel.Helpers
{
    public static class StatusHelpers
    {
        /// <summary>
        /// Matching is exact and case-sensitive: "pen", null or any unknown code returns an empty
        /// string.
        /// </summary>
        public static string GetSiteStatusFullname(string shortStatus)
        {
            switch(shortStatus)
            {
                case "PEN":
                    return "Pending";
                case "INV":
                    return "Invalid";
                case "APR":
                    return "Approved";
                case "REJ":
                    return "Rejected";
            }
            return string.Empty;
        }

        /// <summary>
        /// Any enum value without a case returns an empty string, so a new RunningStatus member
        /// shows blank until a case is added here.
        /// </summary>
        public static string GetStatusFullname(RunningStatus runningStatus)
        {
            switch (runningStatus)
            {
                case RunningStatus.IS_DCM:
                    return "Decommissioned";
                case RunningStatus.IS_DEL:
                    return "Delivered";
                case RunningStatus.IS_PLA:
                    return "Planned";
                case RunningStatus.IS_RUN:
                    return "Running";
                case RunningStatus.IS_SHT:
                    return "Shutdown";
                case RunningStatus.IS_SPS:
                    return "Spare parts stock";
                case RunningStatus.IS_SBY:
                    return "Standby";
                case RunningStatus.IS_UNK:
                    return "Unknown";
            }
            return string.Empty;
        }

        /// <summary>
        /// This is the inverse of GetStatusFullname. For example, IS_SPS gives "Spare parts stock",
        /// and that text maps back to IS_SPS.
        /// </summary>
        public static RunningStatus GetStatusShortName(string statusName)
        {
            switch(statusName)
            {
                case "Decommissioned":
                    return RunningStatus.IS_DCM;
                case "Delivered":
                    return RunningStatus.IS_DEL;
                case "Planned":
                    return RunningStatus.IS_PLA;
                case "Running":
                    return RunningStatus.IS_RUN;
                case "Shutdown":
                    return RunningStatus.IS_SHT;
                case "Spare parts stock":
                    return RunningStatus.IS_SPS;
                case "Standby":
                    return RunningStatus.IS_SBY;
                case "Unknown":
                    return RunningStatus.IS_UNK;
            }
            // Unmatched text, including null or different casing, falls back to IS_UNK, so
            // "Unknown" and unrecognised input cannot be told apart afterwards.
            return RunningStatus.IS_UNK;
        }
    }
}
