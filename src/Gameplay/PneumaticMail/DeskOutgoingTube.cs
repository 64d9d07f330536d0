/*
 * A dispatched tube shakes in place on the mail desk for the configured time, then is launched off
 * the desk as a physics body and destroyed after its lifetime. The desk's machine must accept the
 * dispatch before the launch happens.
 */
using UnityEngine;
using _Project.Develop.Runtime.Gameplay.Infrastructure;
namespace _Project.Develop.Runtime.Gameplay.PneumaticMail{
 public sealed class DeskOutgoingTube:MonoBehaviour{MailDesk _desk;int _id;Rigidbody _body;Vector3 _basePosition;Quaternion _baseRotation;float _elapsed,_flightTime;bool _sent;
  public void Initialize(MailDesk desk,int id){_desk=desk;_id=id;_body=GetComponent<Rigidbody>();_body.isKinematic=true;_basePosition=transform.position;_baseRotation=transform.rotation;}
  /// <summary>
  /// The shake is ±0.008 up and down and ±2° of yaw. A refused send leaves the tube unsent, so it
  /// keeps shaking and retries every frame.
  /// </summary>
  void Update(){_elapsed+=Time.deltaTime;if(!_sent){transform.position=_basePosition+Vector3.up*(Mathf.Sin(_elapsed*42)*.008f);transform.rotation=_baseRotation*Quaternion.Euler(0,Mathf.Sin(_elapsed*35)*2,0);if(_elapsed>=_desk.Config.DispatchShakeTime)SendNow();}else{_flightTime+=Time.deltaTime;if(_flightTime>_desk.Config.DispatchLifetime)Destroy(gameObject);}}
  /// <summary>
  /// Repeated calls return true without a second launch. Continuous detection keeps the fast tube
  /// from passing through colliders.
  /// </summary>
  public bool SendNow(){if(_sent)return true;if(!_desk.Machine.FinishDispatch(_id,_basePosition+Vector3.up*.25f))return false;_sent=true;ChurchAudio.PlayCueAt(ChurchSound.TubeDispatch,transform.position);_body.isKinematic=false;_body.useGravity=true;_body.linearVelocity=_body.angularVelocity=Vector3.zero;_body.AddForce(_desk.Surface.right*_desk.Config.DispatchSpeed+_desk.Surface.up*_desk.Config.DispatchUpSpeed,ForceMode.VelocityChange);_body.AddTorque(_desk.Surface.forward*1.5f,ForceMode.VelocityChange);_body.collisionDetectionMode=CollisionDetectionMode.ContinuousDynamic;_desk.OnTubeDeparted(this);return true;}
 }
}
