using UnityEngine;

/// <summary>
/// Screen distortion of the battle camera (Psy's waves): made on the first use, then it runs its waves.
/// </summary>
public class DisplacementShader : MonoBehaviour
{
    [SerializeField] private Material material;
    [SerializeField] private float waveSpeed = 1f;

    private float phase;

    public bool Inited { get; private set; }

    public void Init()
    {
        phase = 0f;
        Inited = true;
    }

    private void Update()
    {
        if (!Inited)
            return;

        phase = Mathf.Repeat(phase + waveSpeed * Time.deltaTime, 1f);
        if (material != null)
            material.SetFloat("_Phase", phase);
    }
}
