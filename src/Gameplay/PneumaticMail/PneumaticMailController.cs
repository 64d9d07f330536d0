/*
 * Runs the pneumatic mail machine. At each day start, the day's config is validated and the
 * release schedule is reset. Tick then ejects tubes from outlets while the machine is powered and
 * the shift runs. Each tube carries an order issued in a CandleOrderBook. Desk, tube and candle
 * code call back through OpenOrder, StampOrder, the dispatch methods and TryFulfill. These forward
 * to the order book and raise OrderChanged on success. Initialize must run once before Tick.
 * Spawned tubes and unlit candles are tracked so that EndDay can destroy them.
 */
using System;
using _Project.Develop.Runtime.Configs.Gameplay;
using _Project.Develop.Runtime.Configs.Gameplay.Days;
using _Project.Develop.Runtime.Gameplay.Days;
using _Project.Develop.Runtime.Gameplay.Development;
using _Project.Develop.Runtime.Gameplay.Hero;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;
using _Project.Develop.Runtime.Gameplay.Interaction.Objects;
using _Project.Develop.Runtime.Gameplay.Items.Factories;
using _Project.Develop.Runtime.Infrastructure.AppStates;
using _Project.Develop.Runtime.Utilities.Input.Common;
using UnityEngine;
using Random=UnityEngine.Random;

namespace _Project.Develop.Runtime.Gameplay.PneumaticMail
{
    public sealed class PneumaticMailController : MonoBehaviour
    {
        /// <summary>
        /// Initialize rejects an empty array or any null entry.
        /// </summary>
        [SerializeField] private Transform[] _outlets=Array.Empty<Transform>();
        [SerializeField] private CandleTable _table;
        [SerializeField,Tooltip("Необязательные выставочные тубы из сцены. В игре заменяются дневными заказами.")] private GameObject[] _sampleTubes=Array.Empty<GameObject>();
        [SerializeField] private CandleBox[] _boxes=Array.Empty<CandleBox>();
        [SerializeField] private CharcoalBin _bin;
        [SerializeField] private MailDesk _desk;

        /// <summary>
        /// The order book holds every order's state. All id-based methods below forward to it.
        /// </summary>
        private readonly CandleOrderBook _orders=new CandleOrderBook();
        private readonly PneumaticReleaseSchedule _schedule=new PneumaticReleaseSchedule();
        private readonly System.Collections.Generic.List<MailTubeOrder> _tubes=new System.Collections.Generic.List<MailTubeOrder>();
        private readonly System.Collections.Generic.List<OrderCandle> _candles=new System.Collections.Generic.List<OrderCandle>();
        private readonly System.Collections.Generic.List<CandleOrderTypeConfig> _types=new System.Collections.Generic.List<CandleOrderTypeConfig>();
        private DayCycleController _day;
        private Hero.Hero _hero;
        private AppStateService _app;
        private ItemFactory _items;
        private Camera _camera;
        private PneumaticMachineConfig _config;
        /// <summary>
        /// A value of -1 means no outlet has fired yet today. ReleaseTube reuses the last outlet
        /// only when no other outlet is ready.
        /// </summary>
        private int _previousOutlet=-1;
        /// <summary>
        /// Holds, per outlet, the time at which the next tube may leave. It is rebuilt at day start
        /// to match _outlets.
        /// </summary>
        private float[] _outletReadyAt;

        public bool IsPowered{get;private set;}
        public event Action<bool> PowerChanged;
        public event Action<int> OrderChanged;
        public MailDesk Desk=>_desk;
        public bool HasTubePrefab=>_config!=null&&_config.TubePrefab!=null;
        public bool CanCompleteOrders=>_day!=null&&_day.IsInitialized&&!_day.IsTransitioning&&_day.Phase!=Days.DayPhase.RunComplete&&_app.Current==AppState.Gameplay&&!_hero.LifeCycle.IsDead.Value;

        /// <summary>Forget a candle instance removed from the world.</summary>
        public void ForgetCandle(OrderCandle candle)
        {
            _candles.Remove(candle);
        }

        /// <summary>Forget a ruined, stale tube without changing the daily quota already spent.</summary>
        public void ForgetTube(MailTubeOrder tube)
        {
            _tubes.Remove(tube);
        }

        /// <summary>Remove only an untouched issued order and restore its daily quota slot.</summary>
        public bool CancelIssuedOrder(int id)
        {
            return _orders.CancelIssued(id);
        }

        public void Initialize(DayCycleController day,Hero.Hero hero,AppStateService app,ICommonInput input,ItemFactory items,Transform popupLayer)
        {
            // A second call would subscribe the day handlers twice, so it throws instead.
            if(_day!=null)throw new InvalidOperationException("Pneumatic mail is already initialized.");
            if(_table==null||_outlets.Length==0||Array.Exists(_outlets,point=>point==null))throw new InvalidOperationException("Assign the pneumatic outlets and candle table.");
            _day=day;_hero=hero;_app=app;_items=items;_camera=hero.Character.GetComponentInChildren<Camera>();
            _table.Initialize();
            foreach(CandleBox box in _boxes) if(box!=null) box.Initialize(this);
            // With no bin assigned, a primitive bin is generated next to the table.
            if(_bin==null)CreateBin();
            _bin.Initialize(hero);
            foreach(GameObject sample in _sampleTubes)if(sample!=null)sample.SetActive(false);
            _day.DayStarted+=StartDay;
            _day.DayEnded+=EndDay;
            _day.PhaseChanged+=OnDayPhaseChanged;
            // The current day is set up right away instead of waiting for the next DayStarted.
            StartDay(day.CurrentDayConfig);
            if(_desk!=null)_desk.Initialize(this,hero,app,input,_camera,popupLayer,day);
        }

        private void StartDay(GameDayConfig day)
        {
            // Every day starts unpowered, and only TrySetPowered turns the machine back on.
            SetPowered(false);
            _config=day!=null?day.PneumaticMachine:null;
            _previousOutlet=-1;
            _outletReadyAt=new float[_outlets.Length];
            _types.Clear();
            // Without a machine config the schedule still needs a valid interval. Tick's active
            // flag also requires _config, so nothing is released.
            if(_config==null){_schedule.Reset(0,1);return;}
            var ids=new System.Collections.Generic.HashSet<string>();
            foreach(CandleOrderTypeConfig type in _config.OrderTypes)
            {
                // Order types are keyed by Id in the order book, so a blank or repeated Id, or a
                // missing prefab, throws.
                if(type==null||type.CandlePrefab==null||string.IsNullOrWhiteSpace(type.Id)||!ids.Add(type.Id))throw new InvalidOperationException("Every pneumatic order needs a unique type ID and candle prefab.");
                _types.Add(type);
            }
            if(_types.Count==0||_config.TubePrefab==null)throw new InvalidOperationException("The pneumatic config requires a tube prefab and order types.");
            // Example: a ReleaseInterval of 10 with a multiplier of 0.8 gives 8 seconds. The next
            // line floors the result at 0.5.
            float interval=_config.ReleaseInterval*(_day.Development!=null?_day.Development.Level.TubeIntervalMultiplier:1);
            _schedule.Reset(_config.InitialDelay,Mathf.Max(0.5f,interval));
        }

        public void Tick(float deltaTime)
        {
            if(_day==null)return;
            // The same active flag drives the table preview and the release schedule.
            bool active=_app.Current==AppState.Gameplay&&!_hero.LifeCycle.IsDead.Value;
            _table.RefreshPreview(_hero,active);
            // ReleaseTube runs once per due release. When it returns false, the schedule holds one
            // tube pending.
            _schedule.Tick(deltaTime,active&&IsPowered&&_config!=null&&_day.IsShiftRunning,ReleaseTube);
        }

        /// <summary>Enable machine power only while the current owner's shift is running.</summary>
        public bool TrySetPowered(bool powered)
        {
            if(_day==null||_app.Current!=AppState.Gameplay||_hero.LifeCycle.IsDead.Value||!_day.IsShiftRunning||_config==null||!isActiveAndEnabled)return false;
            // The interval is recomputed on power-on, so development changes since day start
            // apply. The current countdown is left untouched.
            if(powered)_schedule.SetInterval(Mathf.Max(0.5f,_config.ReleaseInterval*(_day.Development!=null?_day.Development.Level.TubeIntervalMultiplier:1)));
            SetPowered(powered);
            return true;
        }

        private void SetPowered(bool powered)
        {
            // Repeated calls with the same value neither record the tutorial step nor raise the
            // event.
            if(IsPowered==powered)return;
            IsPowered=powered;
            if(powered)ChurchTutorials.Record("power");
            PowerChanged?.Invoke(powered);
        }

        private bool ReleaseTube()
        {
            // Uses reservoir sampling: the n-th ready outlet replaces the choice with probability
            // 1/n. For example, with three ready outlets each has a 1/3 chance.
            int chosen=-1,seen=0;
            for(int i=0;i<_outlets.Length;i++)
            {
                if(i==_previousOutlet||_outletReadyAt[i]>Time.time)continue;
                if(UnityEngine.Random.Range(0,++seen)==0)chosen=i;
            }
            // The last outlet is used only as a fallback, and only when it is ready itself.
            if(chosen<0&&_previousOutlet>=0&&_outletReadyAt[_previousOutlet]<=Time.time)chosen=_previousOutlet;
            if(chosen<0)return false;
            Transform outlet=_outlets[chosen];
            _previousOutlet=chosen;
            CandleOrderTypeConfig type=_types[UnityEngine.Random.Range(0,_types.Count)];
            Vector3 direction=outlet.TransformDirection(_config.LocalEjectionDirection);
            // The tube spawns 0.08 units along the ejection direction so it starts just outside
            // the outlet.
            GameObject tube=_items.Create(_config.TubePrefab,outlet.position+direction*0.08f,outlet.rotation);
            try
            {
                // Every InteractableObject is stripped, including on inactive children. Disabling
                // each one first stops it acting before the deferred Destroy runs.
                foreach(InteractableObject component in tube.GetComponentsInChildren<InteractableObject>(true))
                {component.enabled=false;Destroy(component);}
                PneumaticObjects.SetInteractionLayer(tube);
                Rigidbody body=tube.GetComponent<Rigidbody>();
                if(body==null)throw new InvalidOperationException("MailTube requires a Rigidbody.");
                body.collisionDetectionMode=CollisionDetectionMode.ContinuousDynamic;
                body.interpolation=RigidbodyInterpolation.Interpolate;
                // The direction is jittered by up to ±0.035 along the outlet's up and right axes,
                // then normalized. Speed is scaled by a random factor of 0.88 to 1.12.
                body.linearVelocity=(direction+outlet.up*UnityEngine.Random.Range(-0.035f,0.035f)+outlet.right*UnityEngine.Random.Range(-0.035f,0.035f)).normalized*_config.EjectionSpeed*UnityEngine.Random.Range(0.88f,1.12f);
                body.angularVelocity=UnityEngine.Random.insideUnitSphere*UnityEngine.Random.Range(0.25f,1.1f);
                MailTubeOrder order=tube.AddComponent<MailTubeOrder>();
                // The order is issued only after the physics setup succeeds, so a throw above
                // leaves no order behind.
                order.Initialize(this,type,_orders.Issue(type.Id,type.Reward));
                _tubes.Add(order);
                // The outlet stays blocked for clearance divided by speed. For example, a
                // clearance of 0.5 at speed 5 gives 0.1 seconds. The 0.1 speed floor avoids
                // dividing by zero.
                _outletReadyAt[chosen]=Time.time+_config.OutletClearance/Mathf.Max(0.1f,_config.EjectionSpeed);
                return true;
            }
            catch
            {
                // A half-built tube is destroyed before the exception continues up the stack.
                Destroy(tube);
                throw;
            }
        }

        /// <summary>Open a tube order only after the order paper is read on the rune desk.</summary>
        public bool OpenOrder(int id,int capacity)
        {
            if(!_orders.Read(id,capacity))return false;
            OrderChanged?.Invoke(id);
            return true;
        }

        /// <summary>Release a held tube without pushing it through the signal desk.</summary>
        public void ReleaseHeldTube(Rigidbody body)
        {
            // The hero drops only if the carried item is exactly this body.
            if(_hero.CarriedItem?.Body==body)_hero.Drop();
        }

        /// <summary>State of an opened order presented by the runic remote.</summary>
        public bool TryGetOrderStatus(int id,out CandleOrderStatus status)
        {
            return _orders.TryGetStatus(id,out status);
        }

        /// <summary>Authenticate an opened order with the rune desk's daily seal.</summary>
        public bool StampOrder(int id)
        {
            if(!_orders.TryStamp(id))return false;
            OrderChanged?.Invoke(id);
            return true;
        }

        /// <summary>Reserve the candle actually present at the rune desk.</summary>
        public bool BeginDispatch(int id)
        {
            return _orders.TryBeginDispatch(id);
        }

        /// <summary>Return a reserved candle dropped outside the object dispatch point.</summary>
        public void CancelDispatch(int id)
        {
            _orders.CancelDispatch(id);
        }

        /// <summary>Pay and return a candle delivered through the runic Dispatch Point.</summary>
        public bool FinishDispatch(int id,Vector3 position)
        {
            // The order book credits the order through the day controller's callback and returns
            // the reward amount.
            if(!_orders.TryFinishDispatch(id,_day.TryCreditDispatchedOrder,out int reward))return false;
            ChurchTutorials.Record("dispatch");
            OrderChanged?.Invoke(id);
            ShowReward(reward,position);
            return true;
        }

        public GameObject CreateReturnTube(Vector3 position,Quaternion rotation)
        {
            // A return tube gets no order and is not added to _tubes.
            GameObject tube=_items.Create(_config.TubePrefab,position,rotation);
            foreach(InteractableObject component in tube.GetComponentsInChildren<InteractableObject>(true))
            {component.enabled=false;Destroy(component);}
            return tube;
        }

        /// <summary>Create the exact candle requested by a player-played tube.</summary>
        public InteractionResult TakeCandle(CandleOrderTypeConfig type,Hero.Hero hero)
        {
            // Every precondition failure returns the same free-your-hands rejection.
            if(_camera==null||hero.CarriedItem!=null||type==null||type.CandlePrefab==null)return InteractionResult.Rejected("Освободите руки.");
            // The candle spawns 0.65 units in front of the camera so it can be picked up at once.
            GameObject candle=_items.Create(type.CandlePrefab,_camera.transform.position+_camera.transform.forward*0.65f,Quaternion.identity);
            try
            {
                OrderCandle order=candle.AddComponent<OrderCandle>();
                order.Initialize(this,type);
                Carrying.Carryable carryable=candle.GetComponent<Carrying.Carryable>();
                // A candle that cannot be picked up is destroyed and never tracked.
                if(!hero.TryPickUp(carryable)){Destroy(candle);return InteractionResult.Rejected("Не удалось достать свечу.");}
                _candles.Add(order);
                return InteractionResult.Success();
            }
            catch
            {Destroy(candle);throw;}
        }

        public bool TryFulfill(CandleOrderTypeConfig type,out int id)
        {
            id=0;
            // The order book is consulted only while CanCompleteOrders holds.
            if(!CanCompleteOrders||type==null||!_orders.TryFulfill(type.Id,out id))return false;
            OrderChanged?.Invoke(id);
            return true;
        }

        public void ShowReward(int amount,Vector3 position)
        {
            var reward=new GameObject("Candle order reward"){transform={position=position}}.AddComponent<FloatingOrderReward>();
            // The desk's camera is used while it has one, otherwise the hero's camera.
            reward.Initialize(_desk!=null&&_desk.ActiveCamera!=null?_desk.ActiveCamera:_camera,amount);
        }

        private void EndDay()
        {
            SetPowered(false);
            if(_desk!=null)_desk.ResetForDay();
            _orders.Clear();
            // Each tube is dropped from the hero's hands first. It is then deactivated at once,
            // because Destroy only takes effect at the end of the frame.
            foreach(MailTubeOrder tube in _tubes) if(tube!=null){ReleaseHeldTube(tube.GetComponent<Rigidbody>());tube.gameObject.SetActive(false);Destroy(tube.gameObject);}
            _tubes.Clear();
            // Lit or spent candles survive the day end and stay tracked.
            foreach(OrderCandle candle in _candles) if(candle!=null&&!candle.IsLit&&!candle.IsSpent){if(_hero.CarriedItem?.Body==candle.GetComponent<Rigidbody>())_hero.Drop();candle.gameObject.SetActive(false);Destroy(candle.gameObject);}
            // Drops destroyed entries and those just removed, matching the condition in the loop
            // above.
            _candles.RemoveAll(candle=>candle==null||!candle.IsLit&&!candle.IsSpent);
        }

        private void OnDayPhaseChanged(DayPhase phase)
        {
            // Power is cut whenever a phase change leaves the shift stopped.
            if(!_day.IsShiftRunning)SetPowered(false);
        }

        private void CreateBin()
        {
            GameObject bin=GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            bin.name="Charcoal bin";
            bin.transform.position=_table.transform.position+new Vector3(0.95f,0.22f,0);
            bin.transform.localScale=new Vector3(0.35f,0.22f,0.35f);
            bin.layer=6;
            // The cylinder's own collider becomes a trigger. The solid box added below acts as the
            // floor.
            bin.GetComponent<Collider>().isTrigger=true;
            var properties=new MaterialPropertyBlock();
            // Both colour property names are set, so the tint applies whichever one the material's
            // shader reads.
            properties.SetColor("_BaseColor",new Color(0.13f,0.16f,0.14f));
            properties.SetColor("_Color",new Color(0.13f,0.16f,0.14f));
            bin.GetComponent<Renderer>().SetPropertyBlock(properties);
            _bin=bin.AddComponent<CharcoalBin>();
            // The extra box is a solid floor near the cylinder's bottom that catches dropped items
            // inside the discard interior.
            var zone=bin.AddComponent<BoxCollider>();
            zone.size=new Vector3(0.8f,0.1f,0.8f);
            // These local values are scaled by the bin's transform. The floor is therefore 0.28
            // wide and 0.022 thick in world units.
            zone.center=new Vector3(0,-0.8f,0);
        }

        private void OnDestroy()
        {
            // Unsubscribes from the day events only if Initialize ran and subscribed.
            if(_day!=null){_day.DayStarted-=StartDay;_day.DayEnded-=EndDay;_day.PhaseChanged-=OnDayPhaseChanged;}
        }
    }
}
