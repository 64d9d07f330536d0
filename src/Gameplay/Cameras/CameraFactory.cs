/*
 * Creates cameras from one prefab loaded by resource path, in a first-person or an orbit setup.
 * The first-person camera is parented to an eye point with a zeroed local pose. The orbit camera
 * is parented to the target, then given an OrbitCameraRotator built from config values and the
 * user's sensitivity, plus an OrbitCameraDriver that calls the rotator every LateUpdate. The
 * rotator is returned so callers can feed look input and read movement directions.
 */
using _Project.Develop.Runtime.Configs.Gameplay.Characters.Cameras;
using _Project.Develop.Runtime.Utilities.AssetsManagement;
using System;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Cameras
{
    public class CameraFactory
    {
        private const string CameraPath = "Cameras/Camera";

        private readonly ResourcesAssetsLoader _assetsLoader;

        public CameraFactory(ResourcesAssetsLoader assetsLoader)
        {
            _assetsLoader = assetsLoader;
        }

        public Camera CreateFirstPersonCamera(Transform eyesPoint)
        {
            if (eyesPoint == null)
                throw new ArgumentNullException(nameof(eyesPoint));

            // worldPositionStays is false and the local pose is reset next, so the camera sits
            // exactly at the eye point and faces where it faces, whatever offset the prefab
            // carries.
            Camera camera = UnityEngine.Object.Instantiate(_assetsLoader.Load<Camera>(CameraPath), eyesPoint, false);
            camera.transform.localPosition = Vector3.zero;
            camera.transform.localRotation = Quaternion.identity;
            return camera;
        }

        public OrbitCameraRotator CreateOrbitCamera(
            Transform target,
            OrbitCameraConfig config,
            float userSensitivity)
        {
            if (target == null)
                throw new ArgumentNullException(nameof(target));
            if (config == null)
                throw new ArgumentNullException(nameof(config));

            // The zeroed local pose is only a start; the rotator's constructor at once moves the
            // camera to its orbit position in world space.
            Camera camera = UnityEngine.Object.Instantiate(_assetsLoader.Load<Camera>(CameraPath), target, false);
            camera.transform.localPosition = Vector3.zero;
            camera.transform.localRotation = Quaternion.identity;

            // If building the rotator or attaching the driver throws, the new camera is destroyed
            // before the exception is rethrown, so a failed call leaves no stray camera behind
            // (Destroy takes effect at the end of the frame).
            try
            {
                OrbitCameraRotator rotator = new OrbitCameraRotator(
                    target,
                    camera.transform,
                    config.BaseLookSensitivity,
                    userSensitivity,
                    config.MinPitch,
                    config.MaxPitch,
                    config.CameraDistance,
                    config.CameraHeight);

                // Reuses a driver already on the prefab, else adds one; DisallowMultipleComponent
                // on the driver means at most one can exist.
                OrbitCameraDriver driver = camera.GetComponent<OrbitCameraDriver>();
                if (driver == null)
                    driver = camera.gameObject.AddComponent<OrbitCameraDriver>();

                driver.Initialize(rotator);
                return rotator;
            }
            catch
            {
                UnityEngine.Object.Destroy(camera.gameObject);
                throw;
            }
        }
    }
}
