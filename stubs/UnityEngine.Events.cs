// Stands in for UnityEngine.Events: an event the game invokes, with listeners added to it.
namespace UnityEngine.Events;

public delegate void UnityAction();

public partial class UnityEvent : Il2CppInterop.Runtime.InteropTypes.Il2CppObjectBase
{
    event UnityAction Calls;
    public void AddListener(UnityAction call) => Calls += call;
    public void Invoke() => Calls?.Invoke();
}
