/*
 * Commands for application menu items; each name also names the item's icon file.
 */
namespace MovieShrinkBurn.Classes
{
  public enum MainCommands
  {
    none = 0,
    settings = 4,
    exitprogram = 8,
    language = 16,
    helpabout = 18,
    helpsendadavlog = 32
  }
}
