/// <summary>
/// The game's callback: no arguments, no result. It is declared in the global namespace, so it is
/// chosen over System.EventHandler in files that use System.
/// </summary>
public delegate void EventHandler();
