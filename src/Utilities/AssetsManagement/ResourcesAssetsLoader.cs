/*
 * Wraps Resources.Load so that a blank path throws ArgumentException and a path yielding no asset
 * of type T throws InvalidOperationException naming both, rather than returning null.
 */
using System;
using UnityEngine;

namespace _Project.Develop.Runtime.Utilities.AssetsManagement
{
    public class ResourcesAssetsLoader
    {
        public T Load<T>(string resourcePath) where T : UnityEngine.Object
        {
            if (string.IsNullOrWhiteSpace(resourcePath))
                throw new ArgumentException("Resources path must not be empty.", nameof(resourcePath));

            T asset = Resources.Load<T>(resourcePath);
            if (asset == null)
                throw new InvalidOperationException(
                    $"Missing Resources asset '{resourcePath}' of type {typeof(T).FullName}.");

            return asset;
        }
    }
}
