// Stands in for UnityEngine.Events: an event the game invokes, with listeners added to it.
namespace UnityEngine.Events;

public delegate void UnityAction();

public partial class UnityEvent : Il2CppInterop.Runtime.InteropTypes.Il2CppObjectBase
{
    UnityAction _calls;
    public void AddListener(UnityAction call) => _calls += call;
    public void Invoke() => _calls?.Invoke();
}
