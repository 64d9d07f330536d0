/*
 * Hides the hero's head from a first-person view while keeping a full-body shadow. The constructor
 * finds the head bone by exact name and builds a Part for each affected renderer. A skinned mesh
 * with head-weighted vertices gets a copy with those triangles cut out and the neck hole capped by
 * FirstPersonMeshClosure. A renderer placed on or under the head switches to shadows-only instead.
 * SetFirstPerson toggles every Part, and Dispose restores the original state and destroys the
 * meshes and shadow objects the parts created.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace _Project.Develop.Runtime.Gameplay.Hero
{
    internal sealed class FirstPersonBodyVisibility : IDisposable
    {
        /// <summary>
        /// Parts own any copied meshes and shadow objects; Dispose releases them.
        /// </summary>
        private readonly List<Part> _parts = new();

        public FirstPersonBodyVisibility(Transform root, string headBoneName, float headWeightThreshold)
        {
            Transform head = null;
            // Inactive children are searched too, and the first exact name match in hierarchy
            // order is the head.
            foreach (Transform transform in root.GetComponentsInChildren<Transform>(true))
                if (string.Equals(transform.name, headBoneName, StringComparison.Ordinal))
                {
                    head = transform;
                    break;
                }

            if (head == null)
                throw new InvalidOperationException($"HeroView: head bone '{headBoneName}' was not found.");

            Renderer[] renderers = root.GetComponentsInChildren<Renderer>(true);
            // If building a part throws, for example on an unreadable mesh, the parts added so far
            // are disposed so their copies are not leaked, and then the exception propagates.
            try
            {
                // Skinned renderers with a mesh are split by bone weights. Every other renderer
                // counts as head only if its transform is the head or lies below it.
                foreach (Renderer renderer in renderers)
                    if (renderer is SkinnedMeshRenderer skinned && skinned.sharedMesh != null)
                        AddSkinnedPart(skinned, head, headWeightThreshold);
                    else if (renderer.transform == head || renderer.transform.IsChildOf(head))
                        _parts.Add(new Part(renderer));
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        public void SetFirstPerson(bool firstPerson)
        {
            foreach (Part part in _parts)
                part.SetFirstPerson(firstPerson);
        }

        /// <summary>
        /// Vertices whose summed weight on head bones reaches the threshold are head vertices, and
        /// any triangle touching one is dropped from the visible body mesh.
        /// </summary>
        private void AddSkinnedPart(SkinnedMeshRenderer renderer, Transform head, float threshold)
        {
            Transform[] bones = renderer.bones;
            bool[] headBones = new bool[bones.Length];
            bool hasHeadBone = false;
            for (int i = 0; i < bones.Length; i++)
            {
                // A bone counts if it is the head or any descendant of it; null bone slots never
                // count.
                headBones[i] = bones[i] != null && (bones[i] == head || bones[i].IsChildOf(head));
                hasHeadBone |= headBones[i];
            }
            // With no head bone in the skin, the renderer is handled like a rigid one and hidden
            // only when it sits under the head.
            if (!hasHeadBone)
            {
                if (renderer.transform == head || renderer.transform.IsChildOf(head))
                    _parts.Add(new Part(renderer));
                return;
            }

            Mesh source = renderer.sharedMesh;
            // Bone weights and triangles are read from the CPU copy of the mesh, so a non-readable
            // mesh is rejected.
            if (!source.isReadable)
                throw new InvalidOperationException(
                    $"HeroView: enable Read/Write on model '{source.name}'.");

            BoneWeight[] weights = source.boneWeights;
            // A mesh without bone weights leaves every entry false, so nothing is removed.
            bool[] headInfluenced = new bool[source.vertexCount];
            for (int v = 0; v < weights.Length; v++)
            {
                BoneWeight w = weights[v];
                float influence = HeadWeight(w.boneIndex0, w.weight0, headBones) +
                                  HeadWeight(w.boneIndex1, w.weight1, headBones) +
                                  HeadWeight(w.boneIndex2, w.weight2, headBones) +
                                  HeadWeight(w.boneIndex3, w.weight3, headBones);
                // Example: 0.6 on a head bone plus 0.4 on a spine bone gives 0.6; with a threshold
                // of 0.5 the vertex is head.
                headInfluenced[v] = influence >= threshold;
            }

            var originalTriangles = new int[source.subMeshCount][];
            var bodyTriangles = new List<int>[source.subMeshCount];
            int removed = 0;
            int retained = 0;
            for (int sub = 0; sub < source.subMeshCount; sub++)
            {
                int[] triangles = source.GetTriangles(sub);
                originalTriangles[sub] = triangles;
                var retainedTriangles = new List<int>(triangles.Length);
                bodyTriangles[sub] = retainedTriangles;
                // Triangles are index triples, and one head vertex is enough to drop the whole
                // triangle.
                for (int i = 0; i < triangles.Length; i += 3)
                    if (headInfluenced[triangles[i]] || headInfluenced[triangles[i + 1]] ||
                        headInfluenced[triangles[i + 2]])
                    {
                        removed += 3;
                    }
                    else
                    {
                        retainedTriangles.Add(triangles[i]);
                        retainedTriangles.Add(triangles[i + 1]);
                        retainedTriangles.Add(triangles[i + 2]);
                        retained += 3;
                    }
            }
            // There is nothing to hide, so no part is added and the renderer looks the same in
            // both views.
            if (removed == 0)
                return;
            // Rather than building an empty mesh, a mesh that would lose everything becomes a
            // plain part, which draws only its shadow in first person.
            if (retained == 0)
            {
                _parts.Add(new Part(renderer));
                return;
            }

            // Vertices at exactly equal positions share one welded id, numbered 0, 1, 2… in
            // first-seen order. This lets vertices split at UV or normal seams still join up when
            // the cut edge is traced.
            Vector3[] vertices = source.vertices;
            var weldedByPosition = new Dictionary<Vector3, int>();
            var weldedVertices = new int[vertices.Length];
            for (int i = 0; i < vertices.Length; i++)
            {
                if (!weldedByPosition.TryGetValue(vertices[i], out int welded))
                {
                    welded = weldedByPosition.Count;
                    weldedByPosition.Add(vertices[i], welded);
                }
                weldedVertices[i] = welded;
            }

            // Appends cap triangles to bodyTriangles so the neck is not left as an open hole.
            FirstPersonMeshClosure.CloseNeck(originalTriangles, bodyTriangles, weldedVertices);

            // The shared mesh stays untouched; a copy receives the reduced triangles and is owned
            // by the Part.
            Mesh bodyMesh = UnityEngine.Object.Instantiate(source);
            bodyMesh.name = $"{source.name} (first-person body)";
            try
            {
                for (int sub = 0; sub < bodyTriangles.Length; sub++)
                    bodyMesh.SetTriangles(bodyTriangles[sub], sub, false);
                _parts.Add(new Part(renderer, bodyMesh));
            }
            catch
            {
                // No Part owns the copy yet, so it has to be destroyed here.
                DestroyOwned(bodyMesh);
                throw;
            }
        }

        /// <summary>
        /// A bone index outside the array adds nothing instead of throwing.
        /// </summary>
        private static float HeadWeight(int index, float weight, bool[] headBones) =>
            index >= 0 && index < headBones.Length && headBones[index] ? weight : 0;

        public void Dispose()
        {
            // Each part goes back to third-person state before its owned objects are destroyed.
            // Clearing the list makes a second call do nothing.
            foreach (Part part in _parts)
                part.Dispose();
            _parts.Clear();
        }

        private static void DestroyOwned(UnityEngine.Object value)
        {
            if (value == null) return;
            // Destroy is deferred and works only in play mode; outside it, DestroyImmediate is
            // needed.
            if (Application.isPlaying) UnityEngine.Object.Destroy(value); else UnityEngine.Object.DestroyImmediate(value);
        }

        /// <summary>
        /// Keeps a renderer's original shadow mode so it can be restored. Skinned parts also swap
        /// meshes and own a hidden renderer that casts the full-body shadow.
        /// </summary>
        private sealed class Part : IDisposable
        {
            private readonly Renderer _renderer;
            private readonly ShadowCastingMode _originalShadowMode;
            private readonly SkinnedMeshRenderer _skin;
            private readonly Mesh _originalMesh;
            private readonly Mesh _bodyMesh;
            private readonly SkinnedMeshRenderer _shadow;

            public Part(Renderer renderer)
            {
                _renderer = renderer;
                _originalShadowMode = renderer.shadowCastingMode;
            }

            public Part(SkinnedMeshRenderer renderer, Mesh bodyMesh) : this(renderer)
            {
                _skin = renderer;
                _originalMesh = renderer.sharedMesh;
                _bodyMesh = bodyMesh;

                // The child uses the same layer, and SetParent with false gives it zero local
                // offsets, so it lines up with the source renderer.
                var shadowGo = new GameObject("First-person full-body shadow") { layer = renderer.gameObject.layer };
                shadowGo.transform.SetParent(renderer.transform, false);
                _shadow = shadowGo.AddComponent<SkinnedMeshRenderer>();
                // The full original mesh, bones and bounds let this child cast the whole body's
                // shadow while the visible renderer draws the headless copy.
                _shadow.sharedMesh = _originalMesh;
                _shadow.sharedMaterials = renderer.sharedMaterials;
                _shadow.bones = renderer.bones;
                _shadow.rootBone = renderer.rootBone;
                _shadow.localBounds = renderer.localBounds;
                _shadow.quality = renderer.quality;
                // updateWhenOffscreen keeps the shadow mesh skinning even when it would otherwise
                // be culled.
                _shadow.updateWhenOffscreen = true;
                _shadow.shadowCastingMode = ShadowCastingMode.ShadowsOnly;
                _shadow.renderingLayerMask = renderer.renderingLayerMask;
                _shadow.enabled = false;
            }

            public void SetFirstPerson(bool firstPerson)
            {
                // A destroyed renderer compares equal to null, so a part whose renderer is gone
                // does nothing.
                if (_renderer == null)
                    return;
                if (_skin != null)
                {
                    _skin.sharedMesh = firstPerson ? _bodyMesh : _originalMesh;
                    _renderer.shadowCastingMode = firstPerson ? ShadowCastingMode.Off : _originalShadowMode;
                    _shadow.enabled = firstPerson && _renderer.enabled &&
                                      _originalShadowMode != ShadowCastingMode.Off;
                    return;
                }
                // Rigid head parts stay in place but draw only their shadow in first person.
                _renderer.shadowCastingMode = firstPerson ? ShadowCastingMode.ShadowsOnly : _originalShadowMode;
            }

            public void Dispose()
            {
                // The original mesh and shadow mode are put back before the objects they point to
                // are destroyed.
                SetFirstPerson(false);
                if (_shadow != null)
                    DestroyOwned(_shadow.gameObject);
                DestroyOwned(_bodyMesh);
            }
        }
    }
}
