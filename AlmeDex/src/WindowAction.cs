/*
 * Names the window actions, with NONE meaning no action.
 */
namespace AlmeDex
{
  public enum WindowAction
  {
    NONE,
    SET_PASSWORD,
    SELECT_SETUP_FILE,
    NEW_CONNECTION,
  }
}
