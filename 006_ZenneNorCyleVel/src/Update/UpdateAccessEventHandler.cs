/*
 * Handler for update access events; unlike the other handlers here, it receives no sender.
 */
namespace ZenneNor.CyleVel.Update
{
    public delegate void UpdateAccessEventHandler(UpdateAccessEventArgs e);
}
