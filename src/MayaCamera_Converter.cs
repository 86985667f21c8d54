using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the camera locators of a battle and moves one camera with the locator that is playing.
/// A locator is started by name, placed at a target or at the origin, and may have the next one
/// queued; when it stops, its callback runs and the queued locator starts.
/// </summary>
[ExecuteInEditMode]
public class MayaCamera_Converter : MonoBehaviour
{
    private const float ShakeTime = 0.3f;

    [SerializeField]
    private Camera targetCamera;
    [SerializeField]
    private MayaCamera_Locator[] locators = new MayaCamera_Locator[0];
    // Children named after the camera effects ("critical" ...); the one set is active.
    [SerializeField]
    private GameObject[] cameraEffects = new GameObject[0];

    private MayaCamera_Locator currentLocator;
    private Action onFinish;
    private string queuedName;
    private bool queuedRestart;
    private float shakeMagnitude;
    private float shakeTimer;

    public float NormalizedTime
    {
        get { return currentLocator != null ? currentLocator.NormalizedTime : 0f; }
        set
        {
            if (currentLocator != null)
            {
                currentLocator.NormalizedTime = value;
            }
        }
    }

    public MayaCamera_Locator FindLocator(string name)
    {
        return Array.Find(locators, a => a.gameObject.name == name);
    }

    public void AddLocater(MayaCamera_Locator locator)
    {
        locator.transform.parent = transform;
        var list = new List<MayaCamera_Locator>(locators);
        list.Add(locator);
        locators = list.ToArray();
    }

    public void ChangeLocator(string name, bool restart, Action callback)
    {
        ChangeLocator(name, null, restart, callback);
    }

    /// <summary>
    /// Starts the locator at target's place (the origin without one). The callback of the locator
    /// it replaces and any queued locator are dropped. Without restart a locator that is still
    /// playing goes on where it is.
    /// </summary>
    public void ChangeLocator(string name, Transform target, bool restart, Action callback)
    {
        var locator = FindLocator(name);
        if (locator == null)
        {
            BattleServer.Shared.UnityWrap.DebugWrap.LogError("Error. Locator is not found: " + name);
            return;
        }

        if (target != null)
        {
            locator.transform.position = target.position;
            locator.transform.rotation = target.rotation;
        }
        else
        {
            locator.transform.localPosition = Vector3.zero;
            locator.transform.localRotation = Quaternion.identity;
        }

        if (restart || !locator.IsPlaying)
        {
            locator.Restart();
        }
        currentLocator = locator;
        onFinish = callback;
        queuedName = null;
    }

    /// <summary>
    /// Plays the locator with the camera effect on, and takes the effect off when it stops.
    /// </summary>
    public void ChangeLocatorWithEffect(string name, Transform target, string cameraEffectName, Action callback)
    {
        SetCameraEffect(cameraEffectName);
        ChangeLocator(name, target, true, () =>
        {
            SetCameraEffect(null);
            if (callback != null)
            {
                callback();
            }
        });
    }

    public void ChangeBossAppearLocator(string name, Action callback)
    {
        ChangeLocator(name, true, callback);
    }

    /// <summary>
    /// Starts the locator once the current one stops, or at once when none is playing.
    /// </summary>
    public void QueueLocator(string name, bool restart)
    {
        queuedName = name;
        queuedRestart = restart;
        if (currentLocator == null || !currentLocator.IsPlaying)
        {
            FinishLocator();
        }
    }

    public void Shake(float magnitude)
    {
        shakeMagnitude = magnitude;
        shakeTimer = ShakeTime;
    }

    /// <summary>
    /// Turns on the effect of that name and the others off; null or empty turns all off.
    /// </summary>
    public void SetCameraEffect(string name)
    {
        foreach (var effect in cameraEffects)
        {
            effect.SetActive(!string.IsNullOrEmpty(name) && effect.name == name);
        }
    }

    private void FinishLocator()
    {
        var callback = onFinish;
        onFinish = null;
        if (callback != null)
        {
            callback();
        }

        if (!string.IsNullOrEmpty(queuedName))
        {
            ChangeLocator(queuedName, queuedRestart, null);
        }
    }

    private void LateUpdate()
    {
        if (currentLocator == null)
        {
            return;
        }

        currentLocator.UpdateCameraDetail(targetCamera);

        // The shake turns the camera by up to magnitude degrees, less as it runs out.
        if (shakeTimer > 0f && targetCamera != null)
        {
            float power = shakeMagnitude * shakeTimer / ShakeTime;
            targetCamera.transform.Rotate(UnityEngine.Random.Range(-power, power), UnityEngine.Random.Range(-power, power), 0f);
            shakeTimer -= Time.deltaTime;
        }

        if (!currentLocator.IsPlaying)
        {
            FinishLocator();
        }
    }
}
