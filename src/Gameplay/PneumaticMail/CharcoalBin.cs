/*
 * Discards trash items that reach a trigger box inside the bin, first making the hero drop the
 * item if it is the one being carried.
 */
using UnityEngine;
using _Project.Develop.Runtime.Gameplay.Infrastructure;
namespace _Project.Develop.Runtime.Gameplay.PneumaticMail{
 public sealed class CharcoalBin:MonoBehaviour{[SerializeField]BoxCollider _interior;Hero.Hero _hero;public void Initialize(Hero.Hero hero){_hero=hero;if(_interior!=null){_interior.enabled=true;_interior.isTrigger=true;return;}_interior=gameObject.AddComponent<BoxCollider>();_interior.isTrigger=true;_interior.size=new(.75f,1.4f,.75f);}
  void OnTriggerEnter(Collider other)=>TryDiscard(other);
  void OnTriggerStay(Collider other)=>TryDiscard(other);
  /// <summary>
  /// An item counts only when its bounds centre lies inside the box, not when it merely grazes the
  /// edge. Because this also runs on every stay, an item refused while lit is discarded once it can
  /// be.
  /// </summary>
  void TryDiscard(Collider other){if(_interior==null||!_interior.enabled||other.attachedRigidbody==null)return;var rb=other.attachedRigidbody;var p=_interior.transform.InverseTransformPoint(other.bounds.center)-_interior.center;var h=_interior.size*.5f;if(Mathf.Abs(p.x)>h.x||Mathf.Abs(p.y)>h.y||Mathf.Abs(p.z)>h.z)return;var item=rb.GetComponent<ITrashItem>();if(item!=null&&item.CanDiscard){if(_hero!=null&&_hero.CarriedItem?.Body==rb)_hero.Drop();ChurchAudio.PlayCueAt(ChurchSound.TrashDrop,rb.worldCenterOfMass);item.Discard();}}
 }
}
