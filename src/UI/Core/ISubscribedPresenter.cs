/*
 * Presenter that adds Initialize and Dispose to a paired Subscribe and Unsubscribe.
 */
using System;
using _Project.Develop.Runtime.Infrastructure.DI;

namespace _Project.Develop.Runtime.UI.Core
{
    public interface ISubscribedPresenter : IPresenter, IInitializable, IDisposable
    {
        void Subscribe();
        void Unsubscribe();
    }
}
