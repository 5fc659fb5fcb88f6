/*
 * Three-level enum; None holds 0 and is the default, and reordering shifts the numeric values.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Server
{
  public enum ApproveServerTagsType
  {
    None,
    Warn,
    Strict,
  }
}
