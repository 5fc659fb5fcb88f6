/*
 * Fifteen date-range choices, implicitly numbered 0 through 14 in declared order.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Timesheets
{
  public enum SourceDateRangeType
  {
    /// <summary>
    /// Holds 0, so it is also the default.
    /// </summary>
    Today,
    Week,
    Month,
    Year,
    WeekToDate,
    MonthToDate,
    YearToDate,
    PreviousWeek,
    PreviousMonth,
    PreviousYear,
    Last7Days,
    Last30Days,
    LastYear,
    Custom,
    MaxRange,
  }
}
