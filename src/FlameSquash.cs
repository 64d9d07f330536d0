/*
 * Wobbles the object's scale each frame with Perlin noise, stretching Y while thinning X and Z,
 * and restores the starting scale when disabled.
 */
using UnityEngine;
public sealed class FlameSquash : MonoBehaviour
{
    [SerializeField] [Min(0f)]           float _speed  = 6f;
    [SerializeField] [Range(0f, 0.5f)]   float _amount = 0.15f;
    Vector3 _baseScale;
    float   _phase;

    void Awake()
    {
        _baseScale = transform.localScale;
        // A random noise row per instance keeps copies from pulsing in sync.
        _phase     = Random.Range(0f, 100f);
    }

    void Update()
    {
        float n = (Mathf.PerlinNoise(Time.time * _speed, _phase) * 2f - 1f) * _amount;
        // Example: noise 0.75 with _amount 0.15 gives n 0.075, so Y scales by 1.075 and X and Z by
        // 0.9625.
        float x = 1f - n * 0.5f;
        transform.localScale = Vector3.Scale(_baseScale, new Vector3(x, 1f + n, x));
    }

    void OnDisable() => transform.localScale = _baseScale;
}
