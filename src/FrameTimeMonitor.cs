/*
 * Declares Start and Update with empty bodies, so it runs no per-frame logic.
 */
using UnityEngine;
using Unity.Collections;
using UnityEngine.Profiling;

public class FrameTimeMonitor : MonoBehaviour
{
    void Start() { }

    void Update() { }
}
