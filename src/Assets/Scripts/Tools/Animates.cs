/*
 * Moves an orbit camera smoothly to a given spherical position and orbit center over a duration,
 * then invokes a completion callback. Both overloads start the same coroutine on the orbit
 * component itself; the first keeps the current target position as the center. Each frame linearly
 * interpolates both values from their starting state.
 */
using System;
using System.Collections;
using UnityEngine;

namespace elronor
{
    public static class Animates
    {
        public static void OrbitCamera(OrbitControls orbit, Spherical to, Action onDone, float duration)
        {
            orbit.StartCoroutine(Orbit(orbit, to, orbit.target.position, onDone, duration));
        }

        public static void OrbitCamera(OrbitControls orbit, Spherical to, Vector3 center, Action onDone, float duration = 1f)
        {
            orbit.StartCoroutine(Orbit(orbit, to, center, onDone, duration));
        }

        /// <summary>
        /// Deplace la camera orbitale vers la position spherique et le centre voulus, puis appelle onDone
        /// </summary>
        static IEnumerator Orbit(OrbitControls orbit, Spherical to, Vector3 center, Action onDone, float duration)
        {
            Spherical from = new Spherical();
            from.Set(orbit.spherical);
            Vector3 fromCenter = orbit.target.position;
            for (float time = 0; time < duration; time += Time.deltaTime)
            {
                float t = time / duration;
                orbit.spherical.Set(Spherical.Lerp(from, to, t));
                orbit.target.position = Vector3.Lerp(fromCenter, center, t);
                yield return null;
            }
            // Snaps to the exact end state, because the loop stops before t reaches 1. With a
            // duration of zero or less, the loop is skipped and the camera jumps straight here.
            orbit.target.position = center;
            orbit.SetSpherical(to);
            onDone?.Invoke();
        }
    }
}
