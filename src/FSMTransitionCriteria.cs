/// <summary>
/// Condition of an FSM transition: the transition is taken while it returns true.
/// </summary>
public delegate bool FSMTransitionCriteria();
