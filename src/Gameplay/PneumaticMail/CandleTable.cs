/*
 * Holds a table's candle places and decides which are in use. With exactly four and eight points
 * assigned, it builds two fixed layouts and shows one of them, the large one once capacity is
 * above four. Otherwise it grows a single list of places and makes any missing place above the
 * table's renderers. Initialize must run before RefreshPreview, and capacity changes go through
 * SetCapacity so that candles and active places follow.
 */
using System; using UnityEngine;
namespace _Project.Develop.Runtime.Gameplay.PneumaticMail{
 public sealed class CandleTable:MonoBehaviour{[SerializeField,HideInInspector]Transform[] _places=Array.Empty<Transform>();
  private CandleSlot[] _slots,_smallSlots,_largeSlots;
  [Tooltip("Независимые точки маленького стола (4).")][SerializeField]Transform[] _smallTablePlaces=Array.Empty<Transform>();
  [Tooltip("Независимые точки большого стола (8).")][SerializeField]Transform[] _largeTablePlaces=Array.Empty<Transform>();
  [SerializeField,Min(1)]int _capacity=4;
  public int Capacity=>_capacity;
  /// <summary>
  /// Switching layouts moves each candle to the same index in the new layout, as far as the shorter
  /// one reaches. Before Initialize, the number is only stored.
  /// </summary>
  public void SetCapacity(int capacity){_capacity=Mathf.Max(1,capacity);if(_smallSlots!=null){var layout=_capacity>4?_largeSlots:_smallSlots;if(_slots!=layout&&_slots!=null){for(int i=0;i<_slots.Length&&i<layout.Length;i++)if(_slots[i].Occupant!=null)_slots[i].Occupant.PlaceAt(layout[i]);}_slots=layout;foreach(var s in _smallSlots)s.gameObject.SetActive(_slots==_smallSlots);foreach(var s in _largeSlots)s.gameObject.SetActive(_slots==_largeSlots);return;}if(_slots==null)return;Initialize();for(int i=0;i<_slots.Length;i++)_slots[i].gameObject.SetActive(i<_capacity);}
  /// <summary>
  /// Returns early once the fixed layouts exist or the grown list already covers capacity. The
  /// bounds skip renderers under a CandleSlot and particle renderers, so candles and places do not
  /// enlarge them.
  /// </summary>
  public void Initialize(){if(_slots!=null&&(_smallSlots!=null||_slots.Length>=_capacity))return;if(_smallTablePlaces.Length==4&&_largeTablePlaces.Length==8){_smallSlots=CreateSlots(_smallTablePlaces);_largeSlots=CreateSlots(_largeTablePlaces);SetCapacity(_capacity);return;}var bounds=new Bounds(transform.position,Vector3.one*.1f);bool any=false;foreach(var r in GetComponentsInChildren<Renderer>())if(r.GetComponentInParent<CandleSlot>()==null&&r is not ParticleSystemRenderer){if(!any){bounds=r.bounds;any=true;}else bounds.Encapsulate(r.bounds);}
   // The added box is sized in local units: world size divided by the absolute scale, which is
   // kept at least 0.001 so a zero scale cannot divide by zero.
   PneumaticObjects.SetInteractionLayer(gameObject);if(GetComponent<Collider>()==null){var c=gameObject.AddComponent<BoxCollider>();c.center=transform.InverseTransformPoint(bounds.center);var scale=transform.lossyScale;c.size=new(bounds.size.x/Mathf.Max(.001f,Mathf.Abs(scale.x)),bounds.size.y/Mathf.Max(.001f,Mathf.Abs(scale.y)),bounds.size.z/Mathf.Max(.001f,Mathf.Abs(scale.z)));}
   // New places sit 2.5 cm above the top, offset a quarter of the table's size from its centre:
   // place 1 at (−x, −z), 2 at (+x, −z), 3 at (−x, +z) and 4 at (+x, +z). Places beyond capacity
   // start hidden.
   int from=_slots?.Length??0;Array.Resize(ref _slots,Mathf.Max(_capacity,_places.Length));for(int i=from;i<_slots.Length;i++){var p=i<_places.Length?_places[i]:null;if(p==null){p=new GameObject("Candle place "+(i+1)).transform;p.SetParent(transform,true);p.position=new(bounds.center.x+bounds.size.x*(i%2==0?-.25f:.25f),bounds.max.y+.025f,bounds.center.z+bounds.size.z*(i/2==0?-.25f:.25f));}_slots[i]=p.GetComponent<CandleSlot>();if(_slots[i]==null)_slots[i]=p.gameObject.AddComponent<CandleSlot>();_slots[i].Initialize();_slots[i].gameObject.SetActive(i<_capacity);}}
 public void RefreshPreview(Hero.Hero hero,bool gameplay){var candle=hero.CarriedItem?.Body!=null?hero.CarriedItem.Body.GetComponent<OrderCandle>():null;foreach(var s in _slots)if(s.gameObject.activeInHierarchy)s.ShowPreview(gameplay&&candle!=null&&candle.CanPlace);}
 /// <summary>
 /// An unassigned point throws, and a CandleSlot already on a point is reused.
 /// </summary>
 static CandleSlot[] CreateSlots(Transform[] places){var result=new CandleSlot[places.Length];for(int i=0;i<places.Length;i++){if(places[i]==null)throw new InvalidOperationException("Назначьте все точки свечного стола.");result[i]=places[i].GetComponent<CandleSlot>();if(result[i]==null)result[i]=places[i].gameObject.AddComponent<CandleSlot>();result[i].Initialize();}return result;}
}
}
