/*
 * Three grouping choices; DayTagNote holds 0 and is the default value.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks
{
  public enum FreshBooksSyncGroupOption
  {
    DayTagNote,
    DayTagCombinedNotes,
    DayTagWithoutNotes,
  }
}
