// Stand-in for Animancer's finite state machine namespace (Animancer.FSM), which the project imports but calls nothing from.
namespace Animancer.FSM
{
    /// <summary>A state of Animancer's state machine; the project declares none.</summary>
    public interface IState
    {
    }
}
