/*
 * A time range with a required start and a nullable finish.
 */
namespace RensaRix.Models;

public class DateTimeRangeModel
{
    public DateTime start;
    public DateTime? finish;
    public DateTimeRangeModel(DateTime start, DateTime? finish)
    {
        this.start = start;
        this.finish = finish;
    }
}
