/*
 * Traffic units, with byte sizes at values 0 to 4 and bit sizes at 5 to 9, and time units from
 * Second up to Month.
 */
namespace Events
{
    public enum ConditionTrafficUnit
    {
        Byte = 0,
        KB,
        MB,
        GB,
        TB,
        Bit,
        Kbit,
        Mbit,
        Gbit,
        Tbit
    }

    public enum ConditionTimeUnit
    {
        Second = 0,
        Minute,
        Hour,
        Day,
        Month
    }
}
