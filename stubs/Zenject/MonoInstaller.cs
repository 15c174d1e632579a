// Stand-in for Zenject (dependency injection): MonoInstaller.
using UnityEngine;

namespace Zenject
{
    /// <summary>A component that adds bindings to Container in InstallBindings.</summary>
    public abstract class MonoInstaller : MonoBehaviour
    {
        [Inject]
        public DiContainer Container { get; set; }

        public abstract void InstallBindings();
    }
}
