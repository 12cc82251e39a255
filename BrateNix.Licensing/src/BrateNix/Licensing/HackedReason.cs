/*
 * Lists the date and trial-length inconsistencies a check can report, with NoReason as the zero
 * value.
 */
namespace BrateNix.Licensing
{
    public enum HackedReason
    {
        NoReason,
        DaysLeftBiggerThanTrialLenght,
        StartDateBiggerThanEndDate,
        LastRunBiggerThanCurrentDate,
        LastRunBiggerThanEndDate,
        DaysLeftBiggerThanTrialLenght2,
    }
}
