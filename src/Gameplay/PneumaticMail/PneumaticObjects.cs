/*
 * Helpers that prepare spawned objects for interaction. They put a whole hierarchy on layer 6 and
 * measure an object's visual bounds from its renderers. From those bounds they can add a fallback
 * box collider. PrepareCarryable combines these steps with a light rigidbody and a Carryable
 * component.
 */
using _Project.Develop.Runtime.Gameplay.Carrying;
using _Project.Develop.Runtime.Gameplay.Interaction.Objects;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.PneumaticMail
{
    internal static class PneumaticObjects
    {
        /// <summary>Put an object and every child on the interaction layer.</summary>
        public static void SetInteractionLayer(GameObject root)
        {
            foreach(Transform child in root.GetComponentsInChildren<Transform>(true))
                child.gameObject.layer=6;
        }

        public static Bounds VisualBounds(GameObject root)
        {
            Renderer[] renderers=root.GetComponentsInChildren<Renderer>();
            // With no usable renderer, the result is a 0.1 cube at the root's position, so callers
            // always get finite bounds.
            Bounds bounds=new Bounds(root.transform.position,Vector3.one*0.1f);bool found=false;
            // Particle renderers are skipped so effects do not inflate the bounds. The first real
            // renderer seeds the box and the rest extend it.
            foreach(Renderer renderer in renderers) if(!(renderer is ParticleSystemRenderer)) {if(!found){bounds=renderer.bounds;found=true;}else bounds.Encapsulate(renderer.bounds);}
            return bounds;
        }

        /// <summary>Add a local box collider when the root has no box collider.</summary>
        public static BoxCollider EnsureCollider(GameObject root)
        {
            BoxCollider existing=root.GetComponent<BoxCollider>();
            if(existing!=null)return existing;
            Bounds bounds=VisualBounds(root);
            existing=root.AddComponent<BoxCollider>();
            existing.center=root.transform.InverseTransformPoint(bounds.center);
            Vector3 scale=root.transform.lossyScale;
            // World size is divided by the lossy scale to get collider units. For example, 1 unit
            // at scale 2 becomes 0.5. The 0.001 floor avoids dividing by zero.
            existing.size=new Vector3(bounds.size.x/Mathf.Max(0.001f,Mathf.Abs(scale.x)),bounds.size.y/Mathf.Max(0.001f,Mathf.Abs(scale.y)),bounds.size.z/Mathf.Max(0.001f,Mathf.Abs(scale.z)));
            return existing;
        }

        public static Carryable PrepareCarryable(GameObject root)
        {
            SetInteractionLayer(root);
            // A collider is added only when none exists anywhere in the hierarchy.
            if(root.GetComponentsInChildren<Collider>().Length==0)EnsureCollider(root);
            Rigidbody body=root.GetComponent<Rigidbody>();
            if(body==null)body=root.AddComponent<Rigidbody>();
            // Mass and gravity are set every time, even on a rigidbody that already existed.
            body.mass=0.25f;body.useGravity=true;
            Carryable carryable=root.GetComponent<Carryable>();
            return carryable!=null?carryable:root.AddComponent<Carryable>();
        }
    }
}
