/*
 * A desk turns incoming pneumatic order tubes into paper forms on a surface, lets the player stamp
 * them, and packs forms dragged into the outgoing zone into return tubes. A MailDeskIntake trigger
 * hands each arriving tube to the tube's TryDeposit with this desk, and TryReceive spawns a form
 * once the controller agrees to open the order. CertifyAt stamps the form under a point, and
 * Update packs forms found in the packing zone. The _documents list is shared by placement,
 * overlap checks, stamping and packing. The single _packing slot lets only one outgoing tube be in
 * flight at a time. Initialize must run first, because Update, TryReceive and the zone builder all
 * depend on Machine and the session.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

using _Project.Develop.Runtime.Gameplay.Days;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;
namespace _Project.Develop.Runtime.Gameplay.PneumaticMail
{
    public sealed class MailDesk : PneumaticInteractable
    {
        [SerializeField] private _Project.Develop.Runtime.Configs.Gameplay.PneumaticMail.MailDeskConfig _config;
        [SerializeField] private Transform _surface;
        [SerializeField] private MailDeskIntake _intake;
        [SerializeField] private Transform _stampStand;
        [SerializeField] private Transform _packingPoint;
        [SerializeField] private BoxCollider _packingZone;
        [SerializeField] private DeskStamp _stamp;
        /// <summary>
        /// Optional placement slots for incoming forms; when empty, three computed points in the
        /// left lane are used instead.
        /// </summary>
        [SerializeField] private Transform[] _incomingPaperPoints = Array.Empty<Transform>();
        /// <summary>
        /// Live forms on the desk; entries may be destroyed objects, so every reader null-checks
        /// them or prunes them first.
        /// </summary>
        private readonly List<OrderDocument> _documents = new List<OrderDocument>();
        /// <summary>
        /// Every outgoing tube created by packing, kept so ResetForDay can send and destroy those
        /// still present.
        /// </summary>
        private readonly List<DeskOutgoingTube> _packets = new List<DeskOutgoingTube>();
        /// <summary>
        /// Every material made by Material(), destroyed in OnDestroy.
        /// </summary>
        private readonly List<Material> _materials = new List<Material>();
        /// <summary>
        /// Renderers of child TextMesh labels, enabled only while reading.
        /// </summary>
        private readonly List<Renderer> _deskLabels = new List<Renderer>();
        /// <summary>
        /// The tube currently leaving; while set, Update packs nothing. It is cleared by
        /// OnTubeDeparted for that tube, by ResetForDay, or by a failed pack.
        /// </summary>
        private DeskOutgoingTube _packing;
        private MailDeskSession _session;
        public bool IsReading { get; private set; }
        public PneumaticMailController Machine { get; private set; }
        public _Project.Develop.Runtime.Configs.Gameplay.PneumaticMail.MailDeskConfig Config => _config;
        public Transform Surface => _surface;
        public Camera ActiveCamera => _session != null ? _session.ActiveCamera : null;
        public Material PaperMaterial { get; private set; }
        public Material ToolMaterial { get; private set; }
        public Material InkMaterial { get; private set; }
        /// <summary>
        /// The fallback point sits just above the stand cylinder that BuildZones places at local z
        /// 0.25.
        /// </summary>
        public Vector3 StampStand => _stampStand==null ? _surface.TransformPoint(new Vector3(0,0.012f,0.25f)) : _stampStand.position;

        /// <summary>
        /// Runs once: a repeat call returns early because Machine is already set. Machine and
        /// ToolMaterial are assigned before BuildZones, which reads both.
        /// </summary>
        public void Initialize(PneumaticMailController machine, _Project.Develop.Runtime.Gameplay.Hero.Hero hero, _Project.Develop.Runtime.Infrastructure.AppStates.AppStateService app, _Project.Develop.Runtime.Utilities.Input.Common.ICommonInput input, Camera camera, Transform popupLayer, DayCycleController day)
        {
            if (Machine != null) return;
            if (_config == null || _surface == null) throw new InvalidOperationException("Assign MailDesk config and surface.");
            Machine = machine;
            PaperMaterial = Material(new Color(.93f,.88f,.73f), true);
            ToolMaterial = Material(new Color(.24f,.10f,.08f), false);
            InkMaterial = Material(new Color(.65f,.08f,.08f), true);
            // Without a prefab intake, the whole desk layout is generated, including its own
            // intake trigger.
            if (_intake == null) BuildZones();
            else _intake.Initialize(this);
            if (_stamp == null) { _stamp = new GameObject("Physical desk stamp").AddComponent<DeskStamp>(); _stamp.transform.SetParent(_surface,true); }
            _stamp.Initialize(this);
            _session = gameObject.AddComponent<MailDeskSession>();
            _session.Initialize(this, hero, app, input, camera, popupLayer);
            // Labels are collected after BuildZones so generated captions are included, and
            // SetReading(false) then hides them.
            foreach (TextMesh t in GetComponentsInChildren<TextMesh>(true)) _deskLabels.Add(t.GetComponent<Renderer>());
            SetReading(false);
            // Unsubscribed in OnDestroy.
            Machine.OrderChanged += OnOrderChanged;
        }
        public override string InteractionText => "Сесть за стол с бланками";
        public override InteractionResult Perform(_Project.Develop.Runtime.Gameplay.Hero.Hero hero) => TryEnter(hero) ? InteractionResult.Success() : InteractionResult.Rejected("Стол сейчас недоступен.");
        public bool TryEnter(_Project.Develop.Runtime.Gameplay.Hero.Hero hero) => _session != null && _session.TryEnter(hero);
        /// <summary>
        /// Entering the session is required first; if it is refused, the form is not inspected.
        /// </summary>
        public bool TryInspect(_Project.Develop.Runtime.Gameplay.Hero.Hero hero, OrderDocument document)
        { if (_session==null || !_session.TryEnter(hero)) return false; _session.Inspect(document); return true; }
        public void SetReading(bool reading)
        { IsReading=reading; foreach(Renderer r in _deskLabels) if(r!=null)r.enabled=reading; foreach(OrderDocument d in _documents) if(d!=null)d.SetReading(reading); }
        // Intake
        public bool TryReceive(MailTubeOrder tube)
        {
            _documents.RemoveAll(d=>d==null);
            // Accepts a tube only while its order is still Issued and the desk holds fewer than
            // MaxDocuments live forms; destroyed forms are pruned first so they do not count
            // toward the limit.
            if(Machine==null||tube==null||tube.Machine!=Machine||_documents.Count>=_config.MaxDocuments||!Machine.TryGetOrderStatus(tube.OrderId,out CandleOrderStatus status)||status!=CandleOrderStatus.Issued)return false;
            // The slot is chosen before the new form exists, so the form does not count against
            // its own position.
            Vector3 placement=IncomingPaperPosition();
            OrderDocument doc=new GameObject("Order form "+tube.OrderId).AddComponent<OrderDocument>();
            doc.transform.SetParent(_surface,true); doc.transform.SetPositionAndRotation(placement, _surface.rotation);
            // If Initialize or OpenOrder throws, the half-built form is destroyed and the
            // exception is rethrown, leaving the desk unchanged.
            try{doc.Initialize(this,tube.OrderId,tube.Type);
                // The controller may still refuse the order; the form is then discarded and the
                // tube is not accepted.
                if(!Machine.OpenOrder(tube.OrderId,_config.MaxDocuments)){Destroy(doc.gameObject);return false;}
                // The form is tracked only after the order opens, and it takes on the current
                // reading state.
                _documents.Add(doc);doc.Refresh();doc.SetReading(IsReading);_session.SetStatus("Бланк принят. Выполните указанный заказ и заверьте его печатью.");return true;
            }catch{Destroy(doc.gameObject);throw;}
        }
        /// <summary>
        /// Chooses the candidate whose nearest existing form is farthest away. With no forms, every
        /// candidate scores float.MaxValue, and only the first beats -1, so slot 0 wins. With
        /// nearest squared distances of 0.01 and 0.2, the 0.2 point is chosen.
        /// </summary>
        private Vector3 IncomingPaperPosition()
        {
            Vector3 best=Vector3.zero; float bestScore=-1f;
            // Fallback points sit at local x = -SurfaceSize.x/3 and z = -0.34, 0 and 0.34.
            int count=_incomingPaperPoints.Length>0?_incomingPaperPoints.Length:3;
            for(int i=0;i<count;i++)
            {
                // A null entry inside the array falls back to the computed point for that index.
                Vector3 point=i<_incomingPaperPoints.Length&&_incomingPaperPoints[i]!=null
                    ?_incomingPaperPoints[i].position
                    :_surface.TransformPoint(new Vector3(-_config.SurfaceSize.x/3f,0.012f,(i-1)*.34f));
                float nearest=float.MaxValue;
                // Squared distances are enough, since they are only compared.
                foreach(OrderDocument other in _documents)if(other!=null)nearest=Mathf.Min(nearest,(point-other.transform.position).sqrMagnitude);
                if(nearest>bestScore){bestScore=nearest;best=point;}
            }
            return best;
        }
        /// <summary>
        /// Clamps in surface local space, where SurfaceSize.x spans local x and SurfaceSize.y spans
        /// local z. The margin keeps half a sheet inside the edge, and the height replaces local y.
        /// </summary>
        public Vector3 ClampToSurface(Vector3 world,Vector2 margin,float height)
        { Vector3 p=_surface.InverseTransformPoint(world); Vector2 half=_config.SurfaceSize*.5f; p.x=Mathf.Clamp(p.x,-half.x+margin.x,half.x-margin.x); p.z=Mathf.Clamp(p.z,-half.y+margin.y,half.y-margin.y); p.y=height; return _surface.TransformPoint(p);} 
        // Manual sheets must not overlap, otherwise certification and clipping
        // could be ambiguous when several orders are on the desk at once.
        public Vector3 ResolveDocumentMove(OrderDocument document, Vector3 from, Vector3 target)
        {
            // Walks toward the clamped target in steps of at most 1.5 cm, so a sheet stops against
            // a neighbour instead of jumping through it. A 0.1 distance gives ceil(6.67) = 7
            // steps.
            Vector3 current=_surface.InverseTransformPoint(from);
            Vector3 desired=_surface.InverseTransformPoint(ClampToSurface(target,document.PaperSize*.5f,.012f));
            // A zero distance still yields one zero-length step.
            int steps=Mathf.Max(1,Mathf.CeilToInt(Vector3.Distance(current,desired)/.015f));
            Vector3 step=(desired-current)/steps;
            for(int i=0;i<steps;i++)
            {
                Vector3 desiredStep=current+step;
                // A blocked step tries sliding along x, then along z; both can succeed in one
                // iteration, and if neither is free the sheet stays put.
                if(DocumentPositionFree(document,desiredStep)){current=desiredStep;continue;}
                Vector3 sideways=current+new Vector3(step.x,0f,0f);
                if(DocumentPositionFree(document,sideways))current=sideways;
                Vector3 depth=current+new Vector3(0f,0f,step.z);
                if(DocumentPositionFree(document,depth))current=depth;
            }
            // The result is forced back onto the paper height whatever the start height was.
            current.y=.012f; return _surface.TransformPoint(current);
        }
        /// <summary>
        /// Axis-aligned overlap test in surface x/z with a 6 mm gap. Two 0.2 by 0.3 sheets must be
        /// at least 0.206 apart in x or 0.306 apart in z.
        /// </summary>
        private bool DocumentPositionFree(OrderDocument source,Vector3 local)
        {
            foreach(OrderDocument other in _documents)
            {
                // Inactive forms, such as those being packed, do not block.
                if(other==null||other==source||!other.gameObject.activeInHierarchy)continue;
                Vector3 otherLocal=_surface.InverseTransformPoint(other.Body.position);
                Vector2 minimumDistance=(source.PaperSize+other.PaperSize)*.5f+Vector2.one*.006f;
                if(Mathf.Abs(local.x-otherLocal.x)<minimumDistance.x&&Mathf.Abs(local.z-otherLocal.z)<minimumDistance.y)return false;
            }
            return true;
        }
        /// <summary>
        /// Scans from the newest form, so the topmost form under the point is the only one handled.
        /// Returns true only when StampOrder succeeds.
        /// </summary>
        public bool CertifyAt(Vector3 point)
        {
            for(int i=_documents.Count-1;i>=0;i--)
            {
                OrderDocument d=_documents[i];
                if(d!=null&&d.Contains(point))
                {
                    if(Machine.StampOrder(d.OrderId)){_Project.Develop.Runtime.Gameplay.Infrastructure.ChurchAudio.PlayCueAt(_Project.Develop.Runtime.Gameplay.Infrastructure.ChurchSound.StampPress,point);_session.SetStatus("Печать поставлена. Переместите бланк вправо для отправки.");return true;}
                    // The already-stamped message relies on Stamped and later statuses sorting at
                    // or above Stamped in the enum.
                    _session.SetStatus(Machine.TryGetOrderStatus(d.OrderId,out CandleOrderStatus stampedStatus)&&stampedStatus>=CandleOrderStatus.Stamped?"Бланк уже заверен. Можно отправлять.":"Сначала поставьте и зажгите свечу нужного типа.");return false;
                }
            }
            // Reached when no form contains the point.
            _session.SetStatus("Наведите штамп на бланк.");return false;
        }
        public bool StampDocked=>_stamp!=null&&_stamp.IsDocked;
        /// <summary>
        /// Skipped before Initialize, while paused, or while a tube is leaving. The break packs at
        /// most one form per frame, and the new _packing then blocks later frames.
        /// </summary>
        private void Update()
        {
            if(Machine==null||Time.timeScale<=0||_packing!=null)return;
            // Any document parked in the outgoing pocket is packeted; several
            // unrelated orders can be cleared quickly while their answers differ.
            for(int i=0;i<_documents.Count;i++){OrderDocument d=_documents[i];if(d!=null&&IsPackingZone(d.transform.position)&&TryPack(d))break;}
        }
        /// <summary>
        /// With a collider, only local x and z are tested, so height is ignored.
        /// </summary>
        public bool IsPackingZone(Vector3 point)
        {
            if(_packingZone!=null){Vector3 p=_packingZone.transform.InverseTransformPoint(point)-_packingZone.center;return Mathf.Abs(p.x)<_packingZone.size.x*.5f&&Mathf.Abs(p.z)<_packingZone.size.z*.5f;}
            // Fallback: the outgoing lane with small margins. With a width of 1.2 this means local
            // x > 0.22.
            Vector3 l=_surface.InverseTransformPoint(point);return l.x>_config.SurfaceSize.x/6f+.02f&&Mathf.Abs(l.z)<_config.SurfaceSize.y*.5f-.05f;
        }
        /// <summary>
        /// BeginDispatch comes first, so a refused order creates nothing. On an exception, the tube
        /// is destroyed, the dispatch is cancelled, _packing is cleared, and the exception is
        /// rethrown.
        /// </summary>
        private bool TryPack(OrderDocument document)
        {
            if(!Machine.BeginDispatch(document.OrderId))return false;
            GameObject visual=null;
            try{
                // The fallback spot hovers above the outgoing lane.
                Vector3 p=_packingPoint!=null?_packingPoint.position:_surface.TransformPoint(new Vector3(_config.SurfaceSize.x/3f,.14f,-.15f));
                visual=Machine.CreateReturnTube(p,_surface.rotation*Quaternion.Euler(90,0,0));
                _packing=visual.AddComponent<DeskOutgoingTube>();_packing.Initialize(this,document.OrderId);
                _packets.RemoveAll(packet=>packet==null); _packets.Add(_packing);
                // The session lets go of the form before it is dropped, and SetActive(false) hides
                // it at once because Destroy takes effect only at the end of the frame.
                _session.ReleaseDocument(document);_documents.Remove(document);document.gameObject.SetActive(false);Destroy(document.gameObject);
                _session.SetStatus("Бланк упакован. Туба отправляется.");_Project.Develop.Runtime.Gameplay.Infrastructure.ChurchAudio.PlayCueAt(_Project.Develop.Runtime.Gameplay.Infrastructure.ChurchSound.PaperHandling,p);return true;
            }catch{ if(visual!=null)Destroy(visual); Machine.CancelDispatch(document.OrderId);_packing=null;throw;}
        }
        /// <summary>
        /// Departures of other tubes leave the current slot untouched.
        /// </summary>
        public void OnTubeDeparted(DeskOutgoingTube tube){if(_packing==tube)_packing=null;}
        private void OnOrderChanged(int id){foreach(OrderDocument d in _documents)if(d!=null&&d.OrderId==id)d.Refresh();}
        // Day flow may unload stale orders, so local camera/document state must reset.
        public void ResetForDay()
        {
            // The session exits first, then each remaining tube is sent immediately before being
            // destroyed.
            _session.ExitImmediately();foreach(DeskOutgoingTube t in _packets)if(t!=null){t.SendNow();Destroy(t.gameObject);}
            _packets.Clear();_packing=null;foreach(OrderDocument d in _documents)if(d!=null){d.gameObject.SetActive(false);Destroy(d.gameObject);}
            // The stamp returns to its stand.
            _documents.Clear();_stamp.Dock();
        }
        // Scene surface and docking
        private void BuildZones()
        {
            float lane=_config.SurfaceSize.x/3f;
            Vector3 zoneScale=new Vector3(lane-.05f,.002f,_config.SurfaceSize.y-.1f);
            CreateVisual(_surface,"Incoming zone",PrimitiveType.Cube,new Vector3(-lane,-.002f,0),zoneScale,Material(new Color(.30f,.27f,.20f),true));
            CreateVisual(_surface,"Stamp zone",PrimitiveType.Cube,new Vector3(0,-.002f,0),zoneScale,Material(new Color(.25f,.24f,.22f),true));
            CreateVisual(_surface,"Outgoing zone",PrimitiveType.Cube,new Vector3(lane,-.002f,0),zoneScale,Material(new Color(.20f,.28f,.28f),true));
            // Physical dock in the middle pocket.
            CreateVisual(_surface,"Stamp stand",PrimitiveType.Cylinder,new Vector3(0,.002f,.25f),new Vector3(.3f,.003f,.3f),ToolMaterial);
            CreateTableText(_surface,"Incoming caption",new Vector3(-lane,.004f,.52f),"ВХОДЯЩИЕ",.035f,TextAnchor.MiddleCenter,Color.white);
            CreateTableText(_surface,"Stamp caption",new Vector3(0,.004f,.52f),"ПЕЧАТЬ",.035f,TextAnchor.MiddleCenter,Color.white);
            CreateTableText(_surface,"Outgoing caption",new Vector3(lane,.004f,.52f),"ОТПРАВКА",.035f,TextAnchor.MiddleCenter,Color.white);
            // A trigger raised 0.2 and 0.5 tall covers almost the whole surface and catches
            // arriving tubes.
            GameObject receiver=new GameObject("Incoming tube receiver");receiver.transform.SetParent(_surface,false);receiver.transform.localPosition=new Vector3(0,.2f,0);
            BoxCollider collider=receiver.AddComponent<BoxCollider>();collider.isTrigger=true;collider.size=new Vector3(_config.SurfaceSize.x-.02f,.5f,_config.SurfaceSize.y-.04f);
            receiver.AddComponent<MailDeskIntake>().Initialize(this);
            // Two empty tubes give the outgoing sorting lane a physical destination.
            for(int i=0;i<2;i++)
            {
                // Without a tube prefab, no decorative tubes are made.
                if(!Machine.HasTubePrefab)break;
                // Two half-scale tubes sit 0.1 either side of the outgoing lane centre.
                GameObject empty=Machine.CreateReturnTube(_surface.TransformPoint(new Vector3(lane+(i-.5f)*.2f,.07f,.26f)),_surface.rotation*Quaternion.Euler(90,0,0));
                empty.name="Empty return tube";empty.transform.SetParent(_surface,true);empty.transform.localScale*=.45f;
                // Colliders are disabled, the body is kinematic, and everything goes on layer 2,
                // Unity's Ignore Raycast layer, so the tubes are purely decorative.
                foreach(Collider c in empty.GetComponentsInChildren<Collider>())c.enabled=false;empty.GetComponent<Rigidbody>().isKinematic=true;
                foreach(Transform t in empty.GetComponentsInChildren<Transform>(true))t.gameObject.layer=2;
            }
        }
        /// <summary>
        /// Prefers URP Unlit or Lit and falls back to Standard if it is missing; every result is
        /// tracked for cleanup.
        /// </summary>
        private Material Material(Color color,bool unlit)
        {Material m=new Material(Shader.Find(unlit?"Universal Render Pipeline/Unlit":"Universal Render Pipeline/Lit")??Shader.Find("Standard"));m.color=color;_materials.Add(m);return m;}
        public GameObject CreateVisual(Transform parent,string name,PrimitiveType shape,Vector3 position,Vector3 scale,Material material)
        {
            // Shared by the desk and by callers, the primitive goes on layer 2.
            GameObject go=GameObject.CreatePrimitive(shape);go.name=name;go.layer=2;go.transform.SetParent(parent,false);go.transform.localPosition=position;go.transform.localScale=scale;
            // The collider is disabled before Destroy because destruction is deferred and the
            // collider would otherwise act for the rest of the frame.
            Collider c=go.GetComponent<Collider>();c.enabled=false;Destroy(c);go.GetComponent<Renderer>().sharedMaterial=material;return go;
        }
        public SpriteRenderer CreateSprite(Transform parent,string name,Sprite sprite,Vector3 position,Vector2 size,int order)
        {
            // Turned 90 degrees about X so the sprite lies flat on its parent.
            GameObject go=new GameObject(name){layer=2};go.transform.SetParent(parent,false);go.transform.localPosition=position;go.transform.localRotation=Quaternion.Euler(90,0,0);
            // Scaling by the sprite's bounds makes it cover exactly the requested size in parent
            // units.
            SpriteRenderer r=go.AddComponent<SpriteRenderer>();r.sprite=sprite;r.sortingOrder=order;go.transform.localScale=new Vector3(size.x/sprite.bounds.size.x,size.y/sprite.bounds.size.y,1);return r;
        }
        public TextMesh CreateTableText(Transform parent,string name,Vector3 position,string text,float size,TextAnchor anchor,Color color)
        {
            GameObject go=new GameObject(name,typeof(TextMesh)){layer=2};go.transform.SetParent(parent,false);go.transform.localPosition=position;go.transform.localRotation=Quaternion.Euler(90,0,0);
            // A large font size with a small characterSize gives sharp, small text on the table.
            TextMesh mesh=go.GetComponent<TextMesh>();mesh.font=_Project.Develop.Runtime.UI.ChurchUITheme.Font;go.GetComponent<MeshRenderer>().sharedMaterial=mesh.font.material;mesh.text=text;mesh.fontSize=64;mesh.characterSize=size;mesh.anchor=anchor;mesh.color=color;return mesh;
        }
        private void OnDestroy(){if(Machine!=null)Machine.OrderChanged-=OnOrderChanged;foreach(Material m in _materials)if(m!=null)Destroy(m);}
    }
    /// <summary>
    /// Both enter and stay forward to the tube, so a tube that rests in the trigger keeps retrying,
    /// for example after the desk frees a slot. GetComponentInParent lets child colliders of a tube
    /// count.
    /// </summary>
    public sealed class MailDeskIntake : MonoBehaviour
    {
        private MailDesk _desk;
        public void Initialize(MailDesk desk){_desk=desk;}
        private void OnTriggerEnter(Collider other){Receive(other);}
        private void OnTriggerStay(Collider other){Receive(other);}
        private void Receive(Collider other){if(_desk==null)return;MailTubeOrder tube=other.GetComponentInParent<MailTubeOrder>();if(tube!=null)tube.TryDeposit(_desk);}
    }
}
