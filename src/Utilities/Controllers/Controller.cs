/*
 * Base for per-frame logic with an on/off switch: Enable and Disable run their hooks only when the
 * state actually flips, and Update calls the subclass's UpdateLogic only while enabled, so
 * repeated calls do nothing.
 */
namespace _Project.Develop.Runtime.Utilities.Controllers
{
    public abstract class Controller
    {
        private bool _isEnabled;

        protected abstract void UpdateLogic(float deltaTime);

        protected bool IsEnabled => _isEnabled;

        public void Enable()
        {
            if (_isEnabled)
                return;

            // The flag is set before OnEnable, so a hook that reads IsEnabled already sees the new
            // state.
            _isEnabled = true;
            OnEnable();
        }

        public void Disable()
        {
            if (!_isEnabled)
                return;

            _isEnabled = false;
            OnDisable();
        }

        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }

        public void Update(float deltaTime)
        {
            if (!_isEnabled)
                return;

            UpdateLogic(deltaTime);
        }
    }
}
