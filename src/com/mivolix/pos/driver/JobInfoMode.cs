/*
 * Mode codes for a job request: status query, delete one job, delete all jobs. Despite the Flags
 * attribute, DEL_ALL (0x11) contains the 0x10 bit of DEL_SPECIFY.
 */
namespace com.mivolix.pos.driver
{
    [System.FlagsAttribute]
    public enum JobInfoMode : int
    {
        EPS_BI_JOB_GET_STATUS		= 0x00,
        EPS_BI_JOB_DEL_SPECIFY		= 0x10,
        EPS_BI_JOB_DEL_ALL			= 0x11,
    }
}
