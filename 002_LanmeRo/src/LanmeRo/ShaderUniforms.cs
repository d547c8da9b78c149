/*
 * Publishes two global shader vectors, spectrumPulse and spectrumRand, every frame, faking a
 * music-driven pulse from elapsed time alone.
 */
using UnityEngine;

namespace LanmeRo
{
    public class ShaderUniforms : MonoBehaviour
    {
        void Update()
        {
            // Playing with the rhythm
            float speedHighFrq = 8.0f;
            float speedMidFrq = 3.0f;
            float speedLowFrq = 4.6f;
            
            float timeHighFrq = Time.time * speedHighFrq;
            float timeMidFrq = Time.time * speedMidFrq;
            float timeLowFrq = Time.time * speedLowFrq;
            
            // Each pulse decays exponentially within a beat and jumps back to 1 at the next; at
            // time 0.1 the high band has phase 0.8, giving exp(-1.2), about 0.30.
            float uniformHighFrq = Mathf.Exp(-(timeHighFrq % 1) * 1.5f);
            float uniformMidFrq = Mathf.Exp(-(timeMidFrq % 1) * 2.4f);
            float uniformLowFrq = Mathf.Exp(-(timeLowFrq % 1) * 1.2f);
            
            // Same trick for the noise
            float pseudoRandHighFrq = (Mathf.Floor(timeHighFrq) * 3.74684f) % 1.0f;
            float pseudoRandMidFrq = (Mathf.Floor(timeHighFrq) * 3.14792f) % 1.0f;
            float pseudoRandLowFrq = (Mathf.Floor(timeHighFrq) * 3.94512f) % 1.0f;
            
            // Update spectrum uniforms
            Shader.SetGlobalVector("spectrumPulse", new Vector4(uniformHighFrq, uniformMidFrq, uniformLowFrq, 0.0f));
            // The per-beat values lie between 0 and 1, and scaling by 6.28 turns them into angles
            // of up to about one full turn.
            Shader.SetGlobalVector("spectrumRand", (new Vector4(pseudoRandHighFrq, pseudoRandMidFrq, pseudoRandLowFrq, 0) * 6.28f));
        }
    }
}
