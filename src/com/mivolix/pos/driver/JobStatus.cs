/*
 * Job states as reported in a job record. DELETE_SUCCESS shares the value 0 with FINISHED, so the
 * two cannot appear as separate cases in one switch.
 */
namespace com.mivolix.pos.driver
{
    public enum JobStatus : int
    {
        EPS_JOBINFO_FINISHED		= 0,
        EPS_JOBINFO_NOT_FINISHED	= 1,
        EPS_JOBINFO_UNKNOWN			= 2,
        EPS_JOBINFO_WAITING			= 3,
        EPS_JOBINFO_ERROR			= 4,
        EPS_JOBINFO_DELETE_SUCCESS	= EPS_JOBINFO_FINISHED,
    }
}
