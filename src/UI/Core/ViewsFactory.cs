using _Project.Develop.Runtime.Utilities.AssetsManagement;
using UnityEngine;

namespace _Project.Develop.Runtime.UI.Core
{
    /// <summary>
    /// Instantiates a view prefab by its id, loaded from the Resources path "UI/Views/&lt;id&gt;".
    /// </summary>
    public class ViewsFactory
    {
        private const string ViewsPath = "UI/Views/";

        private readonly ResourcesAssetsLoader _loader;

        public ViewsFactory(ResourcesAssetsLoader loader)
        {
            _loader = loader;
        }

        public TView Create<TView>(string viewId, Transform parent) where TView : MonoBehaviour
        {
            TView prefab = _loader.Load<TView>(ViewsPath + viewId);
            return Object.Instantiate(prefab, parent);
        }
    }
}
