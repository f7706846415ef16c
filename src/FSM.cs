// The game's own FSM namespace: IronMaiden names it in a using directive but uses nothing in it
// (the state machine's transitions are global types).
namespace FSM
{
}
