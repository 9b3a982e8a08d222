/*
 * Drives a sweeping radar. Other code reports zombie positions through static methods into a
 * locked, shared dictionary. A background thread sums how strongly zombies lie along the current
 * sweep direction. A coroutine turns the sweep 4 degrees per step, rotates the radar image and
 * raises the marker by that sum. The coroutine starts the thread, the two share fwd, playerPos and
 * weight, and clearing isRunning ends both loops.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class radarProcessing : MonoBehaviour {

    public radarAnim[] zombieMarkers;
    public RectTransform marker;
    public Transform radar;

    static Transform player;

    System.Threading.Thread apThread;

	// Use this for initialization
	void Start () {
        player = Camera.main.transform;
        // posesDict is static, so this drops positions left by an earlier instance.
        posesDict.Clear();
        apThread = new System.Threading.Thread(radarThreadRun);
        StartCoroutine(TurnAround());
    }

    void OnDestroy()
    {
        apThread.Abort();
        isRunning = false;
    }

    void OnDisable()
    {
        isRunning = false;
    }

    // Start runs the thread and the turn the first time; each later enable runs them again once
    // the stopped thread has ended.
    void OnEnable()
    {
        if (apThread == null) return;
        // Waits for the previous thread to leave its loop after OnDisable cleared isRunning,
        // before a fresh one is built.
        apThread.Join();
        isRunning = true;
        apThread = new System.Threading.Thread(radarThreadRun);
        StartCoroutine(TurnAround());
    }

    Vector3 fwd = Vector3.zero; 
    Vector3 dir = Vector3.zero;
    Vector3 playerPos = Vector2.zero;


    /// <summary>
    /// Add throws on a hash already present, while UpdateZombiePos adds or overwrites.
    /// </summary>
    public static void addZombie( int hash,Vector3 pos )
    {
        lock( posesDict ) posesDict.Add( hash,pos );
    }


    public static void removeZombie( int hash )
    {
        lock( posesDict ) posesDict.Remove( hash );
    }


    public static void UpdateZombiePos( int hash,Vector3 pos )
    {
        lock( posesDict ) posesDict[hash] = pos;
    }


    static Dictionary<int, Vector3> posesDict = new Dictionary<int, Vector3>();


    void radarThreadRun()
    {
        float w = 0;
        
        while( isRunning )
        {
            w = 0;
            System.Threading.Thread.Sleep( 1 );
            try
            {
                lock( posesDict ) foreach( KeyValuePair<int, Vector3> pair in posesDict )
                {
                    dir = pair.Value - playerPos;
                    dir.y = 0;
                    dir.Normalize();

                    float d = (playerPos - pair.Value).magnitude;
                    // Only zombies within about 11.5 degrees of the sweep count: a dot of 0.99
                    // gives c 0.5, then 10 × 0.5⁴ / d, which is 0.125 at distance 5.
                    float c = Mathf.Clamp01((Vector3.Dot(fwd,dir)-0.98f)*50);
                    c = 10 * Mathf.Pow(c,4) / d;
                    w += c;
                }
            }
            catch( System.Exception )
            {
            }
            readyFlag = true;
            weight = w;

        }
    }


    float weight = 0;
    bool readyFlag = false;
    bool isRunning = true;

    IEnumerator TurnAround()
    {
        Vector2 pos = Vector2.zero;
        float peleng = 0;
        apThread.Start();
        
        while( isRunning )
        {
            readyFlag = false;

            fwd = player.transform.forward;
            fwd.y = 0;
            fwd.Normalize();

            fwd = Quaternion.Euler( 0,peleng,0 )*fwd;
            radar.localRotation = Quaternion.Euler( 0,0,-peleng );

            peleng += 4;

            weight = Mathf.Clamp( weight,0f,1.7f );
            // Weight is capped at 1.7, so with the ±10% jitter the marker's y runs from 85 up to
            // about 122.
            pos.y = 85 + (20*(weight*Random.Range( 0.9f,1.1f )));
            marker.localPosition = pos;
            

            yield return new WaitForSeconds( 0.01f );
            playerPos = player.position;
        }
        yield break;
    }
}
