/*
 * Moves the main camera in three modes: an animated cutscene started with F5, a free orbit toggled
 * with F9, and an effect shot started when the static sfxTrig flag is raised. While the cutscene
 * Animator runs, the other two updates are skipped. The orbit and the effect shot set the sibling
 * PlayerMovement's sfxInProgress flag while they hold the camera.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CameraSFXProcessor : MonoBehaviour
{
    /// <summary>
    /// Offset in the anchor's frame: x along forward, y along right, z along up, then scaled by
    /// camDistance.
    /// </summary>
    public Vector3 camDirection;
    public float camDistance;
    public Transform aimTarget;

    private bool sfxInProcess = false;
    private bool cinematicControl = false;
    private bool cameraGodMode = false;

    private Camera mainCamera;
    private Animator camAnimator;

    public Transform cameraAnchor;

    private PlayerMovement pm;
    private int location = -1;

    /// <summary>
    /// Raised from outside and consumed once per shot; it stays raised while a shot is already
    /// running.
    /// </summary>
    public static bool sfxTrig = false;

    private Vector3 camPosGod = Vector3.zero;

    // Start is called before the first frame update
    void Start()
    {
        mainCamera = Camera.main;

        camAnimator = mainCamera.transform.GetComponent<Animator>();

        if (camAnimator != null)
        {
            camAnimator.enabled = false;
        }

        pm = transform.GetComponent<PlayerMovement>();

        // Falls back to -1 when no location has been saved, and is passed to the cutscene Animator
        // as its location parameter.
        location = PlayerPrefs.GetInt("locationNum", -1);
        
    }

    // Update is called once per frame
    void LateUpdate()
    {
        //cutscene
        if (Input.GetKeyDown(KeyCode.F5) && camAnimator != null)
        {
            camAnimator.SetFloat("location", location);
            camAnimator.enabled = true;
            camAnimator.SetTrigger("playTrig");
            cinematicControl = true;
        }

        //godmode camera
        if (Input.GetKeyDown(KeyCode.F9))
        {            
            // The offset is fixed when F9 is pressed, so later turns of the anchor do not move the
            // orbit point.
            camPosGod = (camDirection.x * cameraAnchor.forward) + (camDirection.y * cameraAnchor.right) + (camDirection.z * cameraAnchor.up);

            camPosGod *= camDistance;

            cameraGodMode = cameraGodMode ? false : true;

            pm.sfxInProgress = cameraGodMode;
        }

        //while on the cutscenes
        if (cinematicControl)
        {
            // Cutscene mode lasts as long as the Animator is active and enabled.
            cinematicControl = camAnimator.isActiveAndEnabled;
        }
        else //main camera processing
        {
            //sfx camera update
            if (sfxTrig && !sfxInProcess)
            {
                sfxTrig = false;
                pm.sfxInProgress = true;
                StartCoroutine(sfxProcessing());
            }

            //godmode camera update
            if (cameraGodMode)
            {
                Vector3 newPos = (camDirection.x * cameraAnchor.forward) + (camDirection.y * cameraAnchor.right) + (camDirection.z * cameraAnchor.up);
                newPos *= camDistance;
                // Closes 5% of the remaining gap each frame toward the anchor plus the fixed
                // offset.
                mainCamera.transform.position = Vector3.Lerp(mainCamera.transform.position, cameraAnchor.position + camPosGod, 0.05f);
                mainCamera.transform.LookAt(cameraAnchor.position);
            }

        }//end of else statement for the cinematicContro
    }//end of LateUpdate


    IEnumerator sfxProcessing()
    {
        // Example: camDirection (-1, 0, 0.5) and camDistance 10 give a point 10 units behind and 5
        // units above the anchor.
        Vector3 newPos = (camDirection.x * cameraAnchor.forward) + (camDirection.y * cameraAnchor.right) + (camDirection.z * cameraAnchor.up);

        newPos *= camDistance;
        sfxInProcess = true;

        Quaternion lookTo = Quaternion.identity;

        while (Vector3.Distance(mainCamera.transform.position, cameraAnchor.position + newPos) > 2f)
        {
            mainCamera.transform.position = Vector3.Lerp(mainCamera.transform.position, cameraAnchor.position + newPos, 0.05f);
            lookTo = Quaternion.LookRotation(PerksProcessor.redeemerPos - mainCamera.transform.position);
            mainCamera.transform.rotation = Quaternion.Lerp(mainCamera.transform.rotation, lookTo, 0.05f);

            yield return new WaitForEndOfFrame();
        }
        // Holds the shot for three seconds, then glides back at 10% per frame until within 0.2
        // units, turning toward the anchor's rotation.
        yield return new WaitForSeconds(3f);

        while (Vector3.Distance(mainCamera.transform.position, cameraAnchor.position) > 0.2f)
        {
            mainCamera.transform.position = Vector3.Lerp(mainCamera.transform.position, cameraAnchor.position, 0.1f);
            mainCamera.transform.rotation = Quaternion.Lerp(mainCamera.transform.rotation, cameraAnchor.rotation, 0.1f);

            yield return new WaitForEndOfFrame();
        }

        sfxInProcess = false;
        pm.sfxInProgress = false;

    }//end of coroutine
}
