/*
 * Runs a close-up session at a mail desk. TryEnter checks the hero and input state, swaps the
 * player camera for a temporary desk camera, switches input to UI mode and builds a HUD. Update
 * then drives a phase machine: Entering and Leaving blend the desk camera between a captured start
 * pose and a target pose, while Active handles reading a form with E and dragging forms or stamps
 * over a plane parallel to the desk. RequestExit starts the blended return, and ExitImmediately
 * tears everything down. Initialize must run before TryEnter.
 */
using _Project.Develop.Runtime.Infrastructure.AppStates;
using _Project.Develop.Runtime.Gameplay.Hero;
using _Project.Develop.Runtime.UI;
using _Project.Develop.Runtime.UI.Gameplay;
using _Project.Develop.Runtime.Utilities.Input.Common;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
namespace _Project.Develop.Runtime.Gameplay.PneumaticMail
{
    public sealed class MailDeskSession : MonoBehaviour
    {
        /// <summary>
        /// These fields hold state that spans frames. The _from values are the pose at the start of
        /// the current camera blend. The _previous values are the cursor and camera settings to
        /// restore on exit. A click in Update sets either _dragPaper or _dragStamp.
        /// </summary>
        private MailDesk _desk; private Hero.Hero _hero; private AppStateService _app; private ICommonInput _input; private Camera _playerCamera, _deskCamera; private Transform _popupLayer; private GameObject _hud; private TextMeshProUGUI _message; private SessionPhase _phase; private float _transition; private Vector3 _fromPosition; private Quaternion _fromRotation; private float _fromFieldOfView; private CursorLockMode _previousLock; private bool _previousCursorVisible, _previousCameraEnabled; private OrderDocument _dragPaper; private DeskStamp _dragStamp; private Vector3 _dragOffset, _approachDirection;
        /// <summary>
        /// The status outlives the HUD: SetStatus stores it even when no label exists, and
        /// CreateHud shows the latest value when the next session starts.
        /// </summary>
        private string _status = "Принесите тубу в левую зону стола.";
        private GameObject _reading; private InputHintView _hints;
        /// <summary>
        /// Null outside a session, because the desk camera is created in TryEnter and destroyed in
        /// ExitImmediately.
        /// </summary>
        public Camera ActiveCamera => _deskCamera;
        /// <summary>
        /// TryEnter and Update use these references without null checks, except for the player
        /// camera, so this must be called first.
        /// </summary>
        public void Initialize(MailDesk desk, Hero.Hero hero, AppStateService app, ICommonInput input, Camera playerCamera, Transform popupLayer) { _desk=desk;_hero=hero;_app=app;_input=input;_playerCamera=playerCamera;_popupLayer=popupLayer; }
        public bool TryEnter(Hero.Hero hero)
        {
            // Entry is refused, with nothing changed, if a session is already running, if the hero
            // is not the one bound in Initialize or is dead, or if the app and input are not both
            // in gameplay.
            if (_phase != SessionPhase.None || hero != _hero || _hero.LifeCycle.IsDead.Value || _app.Current != AppState.Gameplay || _input.CurrentMode != CommonInputMode.Gameplay || _playerCamera == null) return false;
            // These are captured before anything changes so that ExitImmediately can restore the
            // cursor and the player camera exactly as they were.
            _previousLock = Cursor.lockState; _previousCursorVisible = Cursor.visible; _previousCameraEnabled = _playerCamera.enabled;
            // Taken once on entry; the entering target pose sits back from the desk along this
            // direction.
            _approachDirection = -_desk.Surface.forward;
            _desk.SetReading(true);
            // The new camera copies the player camera's settings so the blend starts without a
            // visible jump. It also adds a layer bit to the culling mask and uses a short near
            // plane for close-up desk objects.
            var cameraObject = new GameObject("Mail desk camera", typeof(Camera), typeof(UniversalAdditionalCameraData)); _deskCamera = cameraObject.GetComponent<Camera>(); _deskCamera.CopyFrom(_playerCamera); _deskCamera.cullingMask |= 4; _deskCamera.nearClipPlane = 0.02f;
            // Post-processing follows the player camera and is off if that camera has no URP data.
            // The MainCamera tag lets Camera.main resolve to this camera while the player camera
            // is disabled.
            var sourceData = _playerCamera.GetComponent<UniversalAdditionalCameraData>(); cameraObject.GetComponent<UniversalAdditionalCameraData>().renderPostProcessing = sourceData != null && sourceData.renderPostProcessing; cameraObject.tag = "MainCamera";
            // CaptureTransition must come after the pose is set, because it records that pose as
            // the start of the blend.
            _deskCamera.transform.SetPositionAndRotation(_playerCamera.transform.position,_playerCamera.transform.rotation); _playerCamera.enabled=false; _phase=SessionPhase.Entering; CaptureTransition();
            // These subscriptions are undone only in ExitImmediately. The cancel action starts the
            // blended exit, and leaving UI mode or gameplay ends the session at once.
            _input.SetMode(CommonInputMode.UI); _input.CancelPressed+=RequestExit; _input.ModeChanged+=OnInputModeChanged; _app.Changed+=OnAppChanged; Cursor.lockState=CursorLockMode.None; Cursor.visible=true; CreateHud(); return true;
        }
        private void Update()
        {
            if (_phase==SessionPhase.None) return;
            // Q works in every phase except None, including during the entering blend and while a
            // form is open.
            if (Keyboard.current!=null&&Keyboard.current.qKey.wasPressedThisFrame){RequestExit();return;}
            // A lost or dead hero ends the session without the return blend.
            if (_hero.Character==null||_hero.LifeCycle.IsDead.Value){ExitImmediately();return;}
            if (_phase==SessionPhase.Entering || _phase==SessionPhase.Leaving)
            {
                // _transition rises from 0 toward 1 over CameraTransition seconds, and SmoothStep
                // then eases it. For example, a raw value of 0.25 gives t = 0.15625.
                _transition += Time.deltaTime / _desk.Config.CameraTransition; float t=Mathf.SmoothStep(0,1,Mathf.Clamp01(_transition));
                var leaving = _phase==SessionPhase.Leaving;
                // Leaving aims at the player camera's live pose. Entering aims at FramingHeight
                // above the desk centre, pulled back along the approach direction.
                var toPosition = leaving ? _playerCamera.transform.position : _desk.Surface.position + _desk.Surface.up * FramingHeight() + _approachDirection * _desk.Config.CameraApproachOffset;
                // The camera looks at the desk centre with the desk's forward as its up vector,
                // which fixes how the desk is oriented on screen.
                var toRotation = leaving ? _playerCamera.transform.rotation : Quaternion.LookRotation(_desk.Surface.position - toPosition, _desk.Surface.forward);
                var toFieldOfView = leaving ? _playerCamera.fieldOfView : _desk.Config.CameraFieldOfView;
                _deskCamera.transform.SetPositionAndRotation(Vector3.Lerp(_fromPosition,toPosition,t),Quaternion.Slerp(_fromRotation,toRotation,t)); _deskCamera.fieldOfView=Mathf.Lerp(_fromFieldOfView,toFieldOfView,t);
                // Only Entering finishes into Active; a finished Leaving blend hands over to
                // ExitImmediately for teardown.
                if(_transition>=1){ if(leaving){ExitImmediately();return;} _phase=SessionPhase.Active; }
                return;
            }
            // With no mouse connected, reading and dragging are both skipped this frame.
            var mouse=Mouse.current; if(mouse==null)return;
            // While a form is open, desk interaction is suspended; E closes the form and restores
            // the desk hints.
            if (_reading != null)
            {
                if (Keyboard.current != null && Keyboard.current.eKey.wasPressedThisFrame)
                {
                    Destroy(_reading);
                    _reading = null;
                    ShowControls();
                }
                return;
            }
            var ray=_deskCamera.ScreenPointToRay(mouse.position.ReadValue());
            // E reads the form under the cursor, using the same range and layer mask as clicking
            // and ignoring triggers. Any held object is dropped first without stamping.
            if(Keyboard.current!=null&&Keyboard.current.eKey.wasPressedThisFrame&&Physics.Raycast(ray,out var viewHit,10,68,QueryTriggerInteraction.Ignore))
            {
                var document=viewHit.collider.GetComponentInParent<OrderDocument>();
                // Only documents that belong to this desk react; the same parent check applies to
                // stamps below.
                if(document!=null&&document.GetComponentInParent<MailDesk>()==_desk){ReleaseDrag(false);Inspect(document);return;}
            }
            // Clicks over UI elements are ignored. When a collider sits under both a document and
            // a stamp, the document wins.
            if(mouse.leftButton.wasPressedThisFrame&&(EventSystem.current==null||!EventSystem.current.IsPointerOverGameObject())&&Physics.Raycast(ray,out var hit,10,68,QueryTriggerInteraction.Ignore))
            {
                var document=hit.collider.GetComponentInParent<OrderDocument>(); var stamp=hit.collider.GetComponentInParent<DeskStamp>();
                // The grab offset keeps the object where it was relative to the cursor instead of
                // snapping it. Papers use a 0.012 lift and stamps use StampLift.
                if(document!=null&&document.GetComponentInParent<MailDesk>()==_desk) { _dragPaper=document; _dragOffset=GrabOffset(ray,document.transform.position,0.012f); document.BeginDrag(); }
                else if(stamp!=null&&stamp.GetComponentInParent<MailDesk>()==_desk) { _dragStamp=stamp; _dragOffset=GrabOffset(ray,stamp.transform.position,_desk.Config.StampLift); stamp.BeginDrag(); }
            }
            // Every Active frame projects the cursor onto a plane at the held object's lift above
            // the desk. With nothing held, the point is computed and then discarded.
            var height=_dragStamp!=null?_desk.Config.StampLift:0.012f; var plane=new Plane(_desk.Surface.up,_desk.Surface.position+_desk.Surface.up*height);
            // Only the in-plane part of the offset is added. For example, a paper grabbed 0.05
            // left of its centre stays 0.05 to the right of the cursor as it moves.
            if(plane.Raycast(ray,out var distance)){var point=ray.GetPoint(distance)+Vector3.ProjectOnPlane(_dragOffset,_desk.Surface.up); if(_dragPaper!=null)_dragPaper.DragTo(point); if(_dragStamp!=null)_dragStamp.DragTo(point);}
            // Only a mouse release passes true to the stamp's EndDrag; every other release path
            // passes false.
            if(mouse.leftButton.wasReleasedThisFrame)ReleaseDrag(true);
        }

        /// <summary>
        /// Lets outside code end a paper drag. It ignores any document that is not the one held and
        /// leaves a held stamp untouched.
        /// </summary>
        public void ReleaseDocument(OrderDocument document)
        {
            if(_dragPaper!=document)return;
            _dragPaper.EndDrag();
            _dragPaper=null;
        }

        /// <summary>
        /// Builds a fresh reading overlay, replacing any open one. Update treats a non-null
        /// _reading as reading mode until E closes it. This needs the HUD from CreateHud, since it
        /// parents to _hud and uses _hints.
        /// </summary>
        public void Inspect(OrderDocument document)
        {
            if(_reading!=null)Destroy(_reading);
            _reading=new GameObject("Read order form",typeof(RectTransform),typeof(Image));
            var paper=(RectTransform)_reading.transform;paper.SetParent(_hud.transform,false);paper.anchorMin=paper.anchorMax=paper.pivot=Vector2.one*.5f;
            // The overlay is 650 units tall, with its width set by the paper's aspect ratio; a
            // PaperSize of (0.21, 0.297) gives about 460 by 650.
            paper.sizeDelta=new Vector2(650*document.PaperSize.x/document.PaperSize.y,650);
            // Without a sprite, the plain image is tinted a paper colour; with a sprite, white
            // leaves it unchanged.
            var image=_reading.GetComponent<Image>();image.sprite=document.PaperSprite;image.color=document.PaperSprite==null?new Color32(247,238,213,255):Color.white;
            var textArea=document.TextArea;
            // TextArea is a normalised rect on the paper. Its size scales the paper size, and its
            // centre minus the middle becomes the offset; a centre y of 0.6 on a 650-tall form
            // lifts the text by 65.
            var text=ChurchUITheme.Label(paper,"Form text",document.RequestText,28,Vector2.Scale(paper.sizeDelta,textArea.size),Vector2.Scale(paper.sizeDelta,textArea.center-Vector2.one*.5f));
            text.font=ChurchUITheme.Readable;text.enableAutoSizing=true;text.fontSizeMin=19;text.fontSizeMax=30;
            ChurchUITheme.Label(paper,"Form price",document.PriceText,24,new Vector2(paper.sizeDelta.x*.8f,40),new Vector2(0,-paper.sizeDelta.y*.425f)).font=ChurchUITheme.Readable;
            // Both seals are always created and sit left and right of centre; each is hidden
            // unless the document reports that stamp.
            PreviewSeal(paper,"Completion seal",document.CompletionStampSprite,-.2f,new Color(.12f,.38f,.18f),document.HasCompletionStamp);
            PreviewSeal(paper,"Certification seal",document.CertificationStampSprite,.2f,new Color(.58f,.08f,.07f),document.HasCertificationStamp);
            _hints.Show(("E","Вернуться к столу"),("Q","Выйти"));
        }

        private static void PreviewSeal(RectTransform paper,string name,Sprite sprite,float x,Color color,bool visible)
        {
            // Each seal is a square 38% of the paper width, placed 27% of the paper height below
            // the middle and x widths to the side. It does not catch raycasts.
            var rect=ChurchUITheme.Rect(paper,name,Vector2.one*paper.sizeDelta.x*.38f,new Vector2(paper.sizeDelta.x*x,-paper.sizeDelta.y*.27f));
            var image=rect.gameObject.AddComponent<Image>();image.sprite=sprite;image.color=color;image.preserveAspect=true;image.raycastTarget=false;rect.gameObject.SetActive(visible);
        }

        private void ShowControls()
        {
            _hints.Show(("Q","Выйти"),("LMB","Перетаскивать / отпустить печать"),("E","Читать"));
        }

        /// <summary>
        /// Returns the in-plane vector from where the ray meets the lifted plane to the object's
        /// position, or zero when the ray does not hit that plane.
        /// </summary>
        private Vector3 GrabOffset(Ray ray,Vector3 position,float height)
        {
            var deskPlane=new Plane(_desk.Surface.up,_desk.Surface.position+_desk.Surface.up*height);
            return deskPlane.Raycast(ray,out var distance)?Vector3.ProjectOnPlane(position-ray.GetPoint(distance),_desk.Surface.up):Vector3.zero;
        }
        /// <summary>
        /// Ends and clears whatever is held; with nothing held it does nothing.
        /// </summary>
        private void ReleaseDrag(bool stampOnDrop)
        {
            // The warning appears only for forms in the packing zone whose status is still below
            // Stamped. Forms the machine does not know are dropped silently.
            if(_dragPaper!=null){_dragPaper.EndDrag();if(_desk.IsPackingZone(_dragPaper.transform.position)&&_desk.Machine.TryGetOrderStatus(_dragPaper.OrderId,out var status)&&status<CandleOrderStatus.Stamped)SetStatus("Упаковываются только выполненные и заверенные бланки.");}
            if(_dragStamp!=null)_dragStamp.EndDrag(stampOnDrop);
            _dragPaper=null;_dragStamp=null;
        }
        /// <summary>
        /// Resets progress and records the camera's current pose and FOV, so a new blend starts
        /// from wherever the camera is, even mid-blend.
        /// </summary>
        private void CaptureTransition(){_transition=0;_fromPosition=_deskCamera.transform.position;_fromRotation=_deskCamera.transform.rotation;_fromFieldOfView=_deskCamera.fieldOfView;}
        /// <summary>
        /// Picks a height at which the whole surface fits in view, never lower than CameraHeight.
        /// For example, with a FOV of 60, a surface of 1.2 by 0.8 and an aspect of 1.6: the width
        /// term is 0.75, so 0.8 × 0.6 / 0.577 gives about 0.83.
        /// </summary>
        private float FramingHeight()
        {
            var halfFieldOfView = _desk.Config.CameraFieldOfView * Mathf.Deg2Rad * 0.5f;
            var tangent = Mathf.Tan(halfFieldOfView);
            const float keepOutGuard = 0.6f;
            var surface = _desk.Config.SurfaceSize;
            var heightWise = surface.y;
            var widthWise = surface.x / Mathf.Max(0.1f, _deskCamera.aspect); // needed visible width -> distance
            return Mathf.Max(_desk.Config.CameraHeight, Mathf.Max(heightWise, widthWise) * keepOutGuard / tangent);
        }
        public void RequestExit()
        {
            // Ignored outside a session or while already leaving. During Entering, the return
            // starts from the mid-blend pose.
            if(_phase==SessionPhase.None||_phase==SessionPhase.Leaving)return;
            ReleaseDrag(false);
            _phase=SessionPhase.Leaving;
            CaptureTransition();
        }
        public void ExitImmediately()
        {
            if(_phase==SessionPhase.None)return;
            // The phase is cleared first so that any nested call returns at once.
            _phase=SessionPhase.None;
            _desk.SetReading(false);
            ReleaseDrag(false);
            _input.CancelPressed-=RequestExit;_input.ModeChanged-=OnInputModeChanged;_app.Changed-=OnAppChanged;
            if(_deskCamera!=null){_deskCamera.enabled=false;Destroy(_deskCamera.gameObject);_deskCamera=null;}
            if(_playerCamera!=null)_playerCamera.enabled=_previousCameraEnabled;
            // Destroying the HUD also removes the reading overlay parented to it, so only the
            // references need clearing.
            if(_hud!=null)Destroy(_hud);_reading=null;_hints=null;_hud=null;_message=null;
            // Input and cursor are restored only while the game is still in gameplay with UI
            // input. An exit caused by a mode or app change leaves the new state alone.
            if(_app.Current==AppState.Gameplay&&_input.CurrentMode==CommonInputMode.UI){_input.SetMode(CommonInputMode.Gameplay);Cursor.lockState=_previousLock;Cursor.visible=_previousCursorVisible;}
        }
        private void OnInputModeChanged(){if(_input.CurrentMode!=CommonInputMode.UI)ExitImmediately();}
        private void OnAppChanged(AppState state){if(state!=AppState.Gameplay)ExitImmediately();}
        /// <summary>
        /// Ends an active session on destroy so that no handlers stay subscribed.
        /// </summary>
        private void OnDestroy(){ExitImmediately();}
        public void SetStatus(string status){_status=status;if(_message!=null)_message.text=status;}
        private void CreateHud()
        {
            _hud=new GameObject("Mail desk controls",typeof(RectTransform));var root=(RectTransform)_hud.transform;root.SetParent(_popupLayer,false);root.anchorMin=Vector2.zero;root.anchorMax=Vector2.one;root.offsetMin=root.offsetMax=Vector2.zero;
            _hints=InputHintView.Create(root,28f);
            ShowControls();
            // Clears the event system's current selection; the null-conditional skips this when no
            // event system exists.
            _message=Label(root,_status,22,new Vector2(0,110),new Vector2(1050,65));EventSystem.current?.SetSelectedGameObject(null);
        }
        private static TextMeshProUGUI Label(Transform parent,string text,int size,Vector2 position,Vector2 dimensions)
        {
            // Labels are anchored at the bottom centre, so position is measured up from the
            // parent's bottom edge.
            var gameObject=new GameObject("Label",typeof(RectTransform),typeof(TextMeshProUGUI),typeof(Shadow));var rect=(RectTransform)gameObject.transform;rect.SetParent(parent,false);rect.anchorMin=rect.anchorMax=new Vector2(.5f,0);rect.anchoredPosition=position;rect.sizeDelta=dimensions;
            var label=gameObject.GetComponent<TextMeshProUGUI>();label.font=ChurchUITheme.Current.BodyTMP;label.text=text;label.fontSize=size;label.alignment=TextAlignmentOptions.Center;label.color=new Color32(245,229,184,255);label.raycastTarget=false;return label;
        }
        private enum SessionPhase{None,Entering,Active,Leaving}
    }
}
