/*
 * Three-way enum whose members take implicit values 0, 1 and 2 in declared order.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.AutoTagTimeline.Dto
{
  public enum ApplyTo
  {
    All,
    Selected,
    NotSelected,
  }
}
