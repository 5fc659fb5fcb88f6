/*
 * Three-way enum; Regular comes first, so it holds 0 and is the default.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.AutoTagTimeline.Dto
{
  public enum AutoTagType
  {
    Regular,
    Absorb,
    Append,
  }
}
