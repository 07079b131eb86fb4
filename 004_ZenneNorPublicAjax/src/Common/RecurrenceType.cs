/*
 * Recurrence interval codes, with None as 0 and so the default value.
 */
namespace ZenneNor.Public.Ajax.Common
{
    public enum RecurrenceType
    {
        None    = 0,
        Daily   = 1,
        Weekly  = 2,
        Monthly = 3,
        Yearly  = 4
    }
}
