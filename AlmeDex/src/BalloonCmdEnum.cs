/*
 * Names the balloon commands, with None standing for no command.
 */
namespace AlmeDex
{
  internal enum BalloonCmdEnum
  {
    None,
    ShowWindow,
    Reconnect,
    SystemMessage,
    SelectSetup,
    UpdateObbenix,
  }
}
