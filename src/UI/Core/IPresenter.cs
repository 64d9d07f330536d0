using System;
using _Project.Develop.Runtime.Infrastructure.DI;

namespace _Project.Develop.Runtime.UI.Core
{
    /// <summary>
    /// Binds a view to the game's services; the container initializes and disposes it.
    /// </summary>
    public interface IPresenter : IInitializable, IDisposable
    {
    }
}
