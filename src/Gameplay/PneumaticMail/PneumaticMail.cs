using System; using System.Text; using DG.Tweening; using UnityEngine;
using _Project.Develop.Runtime.Gameplay.Hero; using _Project.Develop.Runtime.Gameplay.Infrastructure;
namespace _Project.Develop.Runtime.Gameplay.PneumaticMail{
 public sealed class CandleTable:MonoBehaviour{[SerializeField,HideInInspector]Transform[] _places=Array.Empty<Transform>();
  private CandleSlot[] _slots,_smallSlots,_largeSlots;
  [Tooltip("Независимые точки маленького стола (4).")][SerializeField]Transform[] _smallTablePlaces=Array.Empty<Transform>();
  [Tooltip("Независимые точки большого стола (8).")][SerializeField]Transform[] _largeTablePlaces=Array.Empty<Transform>();
  [SerializeField,Min(1)]int _capacity=4;
  public int Capacity=>_capacity;
  /// <summary>
  /// When small and large layouts exist, occupants of slot i move to slot i of the new layout; with
  /// 4 small and 8 large slots, going down keeps only the first 4, and candles in slots 5 to 8 stay
  /// where they are.
  /// </summary>
  public void SetCapacity(int capacity){_capacity=Mathf.Max(1,capacity);if(_smallSlots!=null){var source=_capacity>4?_largeSlots:_smallSlots;if(_slots!=source&&_slots!=null){for(int i=0;i<_slots.Length&&i<source.Length;i++)if(_slots[i].Occupant!=null)_slots[i].Occupant.PlaceAt(source[i]);}_slots=source;foreach(var s in _smallSlots)s.gameObject.SetActive(_slots==_smallSlots);foreach(var s in _largeSlots)s.gameObject.SetActive(_slots==_largeSlots);return;}if(_slots==null)return;Initialize();for(int i=0;i<_slots.Length;i++)_slots[i].gameObject.SetActive(i<_capacity);}
  /// <summary>
  /// Both independent layouts are used only with exactly 4 small and 8 large points; any other
  /// count falls back to one generated row of slots sized by capacity.
  /// </summary>
  public void Initialize(){if(_slots!=null&&(_smallSlots!=null||_slots.Length>=_capacity))return;if(_smallTablePlaces.Length==4&&_largeTablePlaces.Length==8){_smallSlots=CreateSlots(_smallTablePlaces);_largeSlots=CreateSlots(_largeTablePlaces);SetCapacity(_capacity);return;}var bounds=new Bounds(transform.position,Vector3.one*.1f);bool any=false;foreach(var r in GetComponentsInChildren<Renderer>())if(r.GetComponentInParent<CandleSlot>()==null&&r is not ParticleSystemRenderer){if(!any){bounds=r.bounds;any=true;}else bounds.Encapsulate(r.bounds);}
   // The box size is divided by the absolute lossy scale, clamped to at least 0.001, because
   // collider size is in local space while the bounds are in world space.
   PneumaticObjects.SetInteractionLayer(gameObject);if(GetComponent<Collider>()==null){var c=gameObject.AddComponent<BoxCollider>();c.center=transform.InverseTransformPoint(bounds.center);var scale=transform.lossyScale;c.size=new(bounds.size.x/Mathf.Max(.001f,Mathf.Abs(scale.x)),bounds.size.y/Mathf.Max(.001f,Mathf.Abs(scale.y)),bounds.size.z/Mathf.Max(.001f,Mathf.Abs(scale.z)));}
   // Slots without an assigned place are laid out in pairs: even indices at -0.25 and odd at +0.25
   // of the width, indices 0 and 1 at the front quarter of the depth, and every later pair at the
   // back quarter.
   int from=_slots?.Length??0;Array.Resize(ref _slots,Mathf.Max(_capacity,_places.Length));for(int i=from;i<_slots.Length;i++){var p=i<_places.Length?_places[i]:null;if(p==null){p=new GameObject("Candle place "+(i+1)).transform;p.SetParent(transform,true);p.position=new(bounds.center.x+bounds.size.x*(i%2==0?-.25f:.25f),bounds.max.y+.025f,bounds.center.z+bounds.size.z*(i/2==0?-.25f:.25f));}_slots[i]=p.GetComponent<CandleSlot>();if(_slots[i]==null)_slots[i]=p.gameObject.AddComponent<CandleSlot>();_slots[i].Initialize();_slots[i].gameObject.SetActive(i<_capacity);}}
 /// <summary>
 /// Previews show only while a carried candle reports it can be placed, and hidden slots are
 /// skipped.
 /// </summary>
 public void RefreshPreview(Hero.Hero hero,bool gameplay){var candle=hero.CarriedItem?.Body!=null?hero.CarriedItem.Body.GetComponent<OrderCandle>():null;foreach(var s in _slots)if(s.gameObject.activeInHierarchy)s.ShowPreview(gameplay&&candle!=null&&candle.CanPlace);}
 /// <summary>
 /// A missing point throws, so a half-assigned table fails on first initialization.
 /// </summary>
 static CandleSlot[] CreateSlots(Transform[] places){var result=new CandleSlot[places.Length];for(int i=0;i<places.Length;i++){if(places[i]==null)throw new InvalidOperationException("Назначьте все точки свечного стола.");result[i]=places[i].GetComponent<CandleSlot>();if(result[i]==null)result[i]=places[i].gameObject.AddComponent<CandleSlot>();result[i].Initialize();}return result;}
}
 public sealed class CharcoalBin:MonoBehaviour{[SerializeField]BoxCollider _interior;Hero.Hero _hero;public void Initialize(Hero.Hero hero){_hero=hero;if(_interior!=null){_interior.enabled=true;_interior.isTrigger=true;return;}_interior=gameObject.AddComponent<BoxCollider>();_interior.isTrigger=true;_interior.size=new(.75f,1.4f,.75f);}
  void OnTriggerEnter(Collider other)=>TryDiscard(other);
  void OnTriggerStay(Collider other)=>TryDiscard(other);
  /// <summary>
  /// The object's bounds centre must lie inside the interior box in its local space, so an object
  /// only touching the trigger edge is not discarded.
  /// </summary>
  void TryDiscard(Collider other){if(_interior==null||!_interior.enabled||other.attachedRigidbody==null)return;var rb=other.attachedRigidbody;var p=_interior.transform.InverseTransformPoint(other.bounds.center)-_interior.center;var h=_interior.size*.5f;if(Mathf.Abs(p.x)>h.x||Mathf.Abs(p.y)>h.y||Mathf.Abs(p.z)>h.z)return;var item=rb.GetComponent<ITrashItem>();if(item!=null&&item.CanDiscard){if(_hero!=null&&_hero.CarriedItem?.Body==rb)_hero.Drop();ChurchAudio.PlayCueAt(ChurchSound.TrashDrop,rb.worldCenterOfMass);item.Discard();}}
 }
 public sealed class DeskOutgoingTube:MonoBehaviour{MailDesk _desk;int _id;Rigidbody _body;Vector3 _basePosition;Quaternion _baseRotation;float _elapsed,_flightTime;bool _sent;
  public void Initialize(MailDesk desk,int id){_desk=desk;_id=id;_body=GetComponent<Rigidbody>();_body.isKinematic=true;_basePosition=transform.position;_baseRotation=transform.rotation;}
  /// <summary>
  /// Before sending, the tube jitters around its base pose; it sends itself once the shake time
  /// passes, and retries every frame while the machine refuses.
  /// </summary>
  void Update(){_elapsed+=Time.deltaTime;if(!_sent){transform.position=_basePosition+Vector3.up*(Mathf.Sin(_elapsed*42)*.008f);transform.rotation=_baseRotation*Quaternion.Euler(0,Mathf.Sin(_elapsed*35)*2,0);if(_elapsed>=_desk.Config.DispatchShakeTime)SendNow();}else{_flightTime+=Time.deltaTime;if(_flightTime>_desk.Config.DispatchLifetime)Destroy(gameObject);}}
  /// <summary>
  /// The tube launches only after the machine accepts the dispatch; on refusal it stays kinematic
  /// and returns false.
  /// </summary>
  public bool SendNow(){if(_sent)return true;if(!_desk.Machine.FinishDispatch(_id,_basePosition+Vector3.up*.25f))return false;_sent=true;ChurchAudio.PlayCueAt(ChurchSound.TubeDispatch,transform.position);_body.isKinematic=false;_body.useGravity=true;_body.linearVelocity=_body.angularVelocity=Vector3.zero;_body.AddForce(_desk.Surface.right*_desk.Config.DispatchSpeed+_desk.Surface.up*_desk.Config.DispatchUpSpeed,ForceMode.VelocityChange);_body.AddTorque(_desk.Surface.forward*1.5f,ForceMode.VelocityChange);_body.collisionDetectionMode=CollisionDetectionMode.ContinuousDynamic;_desk.OnTubeDeparted(this);return true;}
 }
 public sealed class DeskStamp:MonoBehaviour{[SerializeField]Vector3 _colliderCenter=new(0,.095f,0),_colliderSize=new(.13f,.21f,.1f);[SerializeField]Transform _model;MailDesk _desk;Rigidbody _body;Vector3 _target;bool _held;float _pressUntil;bool _pressPending;public bool IsDocked{get;private set;}=true;
  public void Initialize(MailDesk desk){_desk=desk;gameObject.layer=2;if(_model==null){desk.CreateVisual(transform,"Stamp base",PrimitiveType.Cube,new(0,.018f,0),new(.13f,.035f,.1f),desk.ToolMaterial);desk.CreateVisual(transform,"Stamp handle",PrimitiveType.Cylinder,new(0,.09f,0),new(.055f,.06f,.055f),desk.ToolMaterial);desk.CreateVisual(transform,"Stamp grip",PrimitiveType.Sphere,new(0,.17f,0),Vector3.one*.09f,desk.ToolMaterial);} 
   var c=gameObject.GetComponent<BoxCollider>();if(c==null)c=gameObject.AddComponent<BoxCollider>();c.center=_colliderCenter;c.size=_colliderSize;_body=gameObject.GetComponent<Rigidbody>();if(_body==null)_body=gameObject.AddComponent<Rigidbody>();_body.mass=.4f;_body.useGravity=false;_body.interpolation=RigidbodyInterpolation.Interpolate;Dock();}
  public void BeginDrag(){_held=true;IsDocked=false;_target=transform.position;_body.constraints=RigidbodyConstraints.FreezeRotation;}
  public void DragTo(Vector3 world)=>_target=_desk.ClampToSurface(world,Vector2.one*.1f,_desk.Config.StampLift);
  public void Press(){if(_held){_pressUntil=Time.time+.35f;_pressPending=true;}}
  /// <summary>
  /// This is a spring toward the target with gain 320 and damping 32, clamped to an acceleration of
  /// 140, so far targets do not fling the stamp.
  /// </summary>
  void FixedUpdate(){if(!_held)return;var target=_target;bool pressing=Time.time<_pressUntil;target.y=_desk.Surface.position.y+(pressing?.012f:_desk.Config.StampLift);var velocity=(target-_body.position)*320-_body.linearVelocity*32;_body.AddForce(Vector3.ClampMagnitude(velocity,140),ForceMode.Acceleration);if(pressing&&_pressPending&&Mathf.Abs(_body.position.y-target.y)<.045f){_pressPending=false;_desk.CertifyAt(_body.position);}}
  /// <summary>
  /// A release within the dock radius of the stand, measured in the horizontal plane, docks the
  /// stamp instead of stamping.
  /// </summary>
  public void EndDrag(bool stampOnDrop=true){if(!_held)return;_held=false;_pressPending=false;var pos=_body.position;if(Vector2.Distance(new Vector2(pos.x,pos.z),new Vector2(_desk.StampStand.x,_desk.StampStand.z))<=_desk.Config.StampDockRadius){Dock();return;}pos.y=_desk.Surface.position.y+.012f;_body.position=pos;transform.position=pos;_body.linearVelocity=_body.angularVelocity=Vector3.zero;_body.constraints=RigidbodyConstraints.FreezeAll;if(stampOnDrop)_desk.CertifyAt(pos);}
  public void Dock(){_held=false;_pressPending=false;IsDocked=true;_body.linearVelocity=_body.angularVelocity=Vector3.zero;_body.position=_desk.StampStand;transform.position=_desk.StampStand;transform.rotation=_desk.Surface.rotation;_body.constraints=RigidbodyConstraints.FreezeAll;}
 }
}
