/*
 * A stamp that a spring force moves over the mail desk and that presses down to certify what lies
 * beneath it. It rests frozen on its stand until BeginDrag. While it is held, DragTo and Press
 * steer it, and EndDrag either docks it or sets it down and stamps there.
 */
using UnityEngine;
namespace _Project.Develop.Runtime.Gameplay.PneumaticMail{
 public sealed class DeskStamp:MonoBehaviour{[SerializeField]Vector3 _colliderCenter=new(0,.095f,0),_colliderSize=new(.13f,.21f,.1f);[SerializeField]Transform _model;MailDesk _desk;Rigidbody _body;Vector3 _target;bool _held;float _pressUntil;bool _pressPending;public bool IsDocked{get;private set;}=true;
  /// <summary>
  /// Layer 2 is Unity's Ignore Raycast layer by default. Primitive shapes are built only when no
  /// model is assigned.
  /// </summary>
  public void Initialize(MailDesk desk){_desk=desk;gameObject.layer=2;if(_model==null){desk.CreateVisual(transform,"Stamp base",PrimitiveType.Cube,new(0,.018f,0),new(.13f,.035f,.1f),desk.ToolMaterial);desk.CreateVisual(transform,"Stamp handle",PrimitiveType.Cylinder,new(0,.09f,0),new(.055f,.06f,.055f),desk.ToolMaterial);desk.CreateVisual(transform,"Stamp grip",PrimitiveType.Sphere,new(0,.17f,0),Vector3.one*.09f,desk.ToolMaterial);} 
   var c=gameObject.GetComponent<BoxCollider>();if(c==null)c=gameObject.AddComponent<BoxCollider>();c.center=_colliderCenter;c.size=_colliderSize;_body=gameObject.GetComponent<Rigidbody>();if(_body==null)_body=gameObject.AddComponent<Rigidbody>();_body.mass=.4f;_body.useGravity=false;_body.interpolation=RigidbodyInterpolation.Interpolate;Dock();}
  /// <summary>
  /// Only rotation stays frozen, so force can move the stamp. The target starts at its current
  /// position, so it does not jump.
  /// </summary>
  public void BeginDrag(){_held=true;IsDocked=false;_target=transform.position;_body.constraints=RigidbodyConstraints.FreezeRotation;}
  public void DragTo(Vector3 world)=>_target=_desk.ClampToSurface(world,Vector2.one*.1f,_desk.Config.StampLift);
  /// <summary>
  /// Opens a 0.35 s press window and arms one certification. It does nothing unless the stamp is
  /// held.
  /// </summary>
  public void Press(){if(_held){_pressUntil=Time.time+.35f;_pressPending=true;}}
  /// <summary>
  /// This is a spring-damper toward the target: 0.1 m away at rest gives 32 m/s², while 0.5 m gives
  /// 160, capped at 140. Certification fires once, when the stamp is within 4.5 cm of the pressed
  /// height inside the window.
  /// </summary>
  void FixedUpdate(){if(!_held)return;var target=_target;bool pressing=Time.time<_pressUntil;target.y=_desk.Surface.position.y+(pressing?.012f:_desk.Config.StampLift);var acceleration=(target-_body.position)*320-_body.linearVelocity*32;_body.AddForce(Vector3.ClampMagnitude(acceleration,140),ForceMode.Acceleration);if(pressing&&_pressPending&&Mathf.Abs(_body.position.y-target.y)<.045f){_pressPending=false;_desk.CertifyAt(_body.position);}}
  /// <summary>
  /// Within the dock radius of the stand, measured flat, the stamp returns there. Otherwise it
  /// lands frozen 1.2 cm above the surface and, by default, stamps there.
  /// </summary>
  public void EndDrag(bool stampOnDrop=true){if(!_held)return;_held=false;_pressPending=false;var pos=_body.position;if(Vector2.Distance(new Vector2(pos.x,pos.z),new Vector2(_desk.StampStand.x,_desk.StampStand.z))<=_desk.Config.StampDockRadius){Dock();return;}pos.y=_desk.Surface.position.y+.012f;_body.position=pos;transform.position=pos;_body.linearVelocity=_body.angularVelocity=Vector3.zero;_body.constraints=RigidbodyConstraints.FreezeAll;if(stampOnDrop)_desk.CertifyAt(pos);}
  public void Dock(){_held=false;_pressPending=false;IsDocked=true;_body.linearVelocity=_body.angularVelocity=Vector3.zero;_body.position=_desk.StampStand;transform.position=_desk.StampStand;transform.rotation=_desk.Surface.rotation;_body.constraints=RigidbodyConstraints.FreezeAll;}
 }
}
