/*
 * Registers the main scene's services into the container as singletons built by factory methods.
 * The UI root is instantiated from a Resources prefab and owned by SceneUnityObjects. The screen
 * view is created under the root's HUD layer and wrapped by a presenter from the scene presenters
 * factory. The popup service shares that root. The factories resolve one another, so creating the
 * screen presenter also creates the root and the factory.
 */
using _Project.Develop.Runtime.Infrastructure.DI;
using _Project.Develop.Runtime.Infrastructure.Scopes;
using _Project.Develop.Runtime.UI;
using _Project.Develop.Runtime.UI.Core;
using _Project.Develop.Runtime.UI.MainScene;
using _Project.Develop.Runtime.Utilities.AssetsManagement;
using UnityEngine;

namespace _Project.Develop.Runtime.MainScene.Infrastructure
{
    public class MainSceneContextRegistrations
    {
        public static void Process(DIContainer container)
        {
            // CreateUIRoot resolves this tracker to take ownership of the root, so the root's
            // GameObject is destroyed when the tracker is disposed.
            container.RegisterAsSingle(_ => new SceneUnityObjects()).NonLazy();
            container.RegisterAsSingle(CreateUIRoot).NonLazy();
            container.RegisterAsSingle(CreateMainScenePresentersFactory);
            container.RegisterAsSingle(CreateMainSceneScreenPresenter).NonLazy();
            container.RegisterAsSingle(CreateMainScenePopupService);
        }


        private static MainSceneUIRoot CreateUIRoot(DIContainer container)
        {
            MainSceneUIRoot uiRootPrefab = container
                .Resolve<ResourcesAssetsLoader>()
                .Load<MainSceneUIRoot>("UI/MainScene/MainSceneUIRoot");
            
            return container.Resolve<SceneUnityObjects>()
                .Own(Object.Instantiate(uiRootPrefab));
        }

        private static MainScenePresentersFactory CreateMainScenePresentersFactory(
            DIContainer container) 
            => new(container);

        private static MainSceneScreenPresenter CreateMainSceneScreenPresenter(DIContainer container)
        {
            MainSceneUIRoot mainSceneUIRoot = container.Resolve<MainSceneUIRoot>();
            
            // The view is created from the "MainSceneScreen" key as a child of the HUD layer,
            // which requires the UI root to exist first.
            MainSceneScreenView screenView =  container.Resolve<ViewsFactory>()
                .Create<MainSceneScreenView>("MainSceneScreen", mainSceneUIRoot.HUDLayer);
            
            return container.Resolve<MainScenePresentersFactory>().CreateMainMenuScreen(screenView);
        }
        
        /// <summary>
        /// Popups are built with the project-level presenters factory, while the screen presenter
        /// comes from the scene factory.
        /// </summary>
        private static MainScenePopupService CreateMainScenePopupService(DIContainer container) 
            => new(
                container.Resolve<ViewsFactory>(),
                container.Resolve<ProjectPresentersFactory>(), 
                container.Resolve<MainSceneUIRoot>());
    }
}
