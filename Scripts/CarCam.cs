/*
 * Drives the main camera: it follows the player's rigidbody from behind, cycles fixed pan spots
 * during the intro, switches to scripted shots when a race finishes or a flag is captured, and
 * trails the gun barrel while it pans. The Game object found in Start supplies the mode string,
 * the car and the water, which both Update and FixedUpdate read. Update switches underwater fog
 * and the water's rotation, while FixedUpdate moves the camera and changes its field of view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Boo.Lang;
using Boo.Lang.Runtime;
using UnityScript.Lang;

[Serializable]
public class CarCam : MonoBehaviour
{
    private Game g;
    [HideInInspector]
    public Rigidbody target;
    public bool flipWater = true;
    public float height = 1;
    public float targetHeight = 2;
    public float distance = 7.5f;
    public float speed = 0.2f;
    public int totalPans = 3;
    public bool isUnderwater;
    public Transform insideCarCamT;
    private Transform tf;
    private float fogFar;
    private Color fogClr;
    /// <summary>
    /// Counts fixed steps during the finish and flag-capture shots; passing 110 starts the second
    /// phase of each.
    /// </summary>
    private int cFinishDelay;
    private float FOV;
    private float FOVzoom = 60;
    private float FOVturbo = 80;
    /// <summary>
    /// Mode seen on the previous follow step, so a mode change snaps the camera instead of lerping
    /// it.
    /// </summary>
    private String prevMode = System.String.Empty;
    public virtual void Awake()
    {
        // Scene fog values are stored so that leaving the water can restore them.
        fogFar = RenderSettings.fogEndDistance;
        fogClr = RenderSettings.fogColor;
        // Baseline field of view; FixedUpdate moves the field of view back toward it by 0.2
        // degrees per step.
        FOV = Camera.main.fieldOfView;
        if (GameObject.FindGameObjectWithTag("Player"))
            target = GameObject.FindGameObjectWithTag("Player").rigidbody;
    }

    /// <summary>
    /// Coroutine: while the mode is "pan", it moves the camera to objects named CamPan1 to CamPanN
    /// every 6 seconds. The counter wraps, so with totalPans 3 it visits 1, 2, 3, 1. The mode is
    /// only rechecked after each wait.
    /// </summary>
    public virtual IEnumerator Start()
    {
        tf = transform;
        g = (Game)UnityEngine.Object.FindObjectOfType(typeof(Game));
        int camPanNum = 0;
        while (g.mode == "pan")
        {
            if ((camPanNum += 1) > totalPans)
                camPanNum = 1;
            transform.position = GameObject.Find(RuntimeServices.op_Addition("CamPan", camPanNum)).transform.position;
            yield return new WaitForSeconds(6);
        }
    }

    public virtual void Update()
    {
        // Underwater state changes only when the camera crosses the water object's height; with no
        // water, nothing happens.
        if (g.water != null)
        {
            if (!(isUnderwater))
            {
                if (tf.position.y < g.water.transform.position.y)
                {
                    // Replaces the water's whole rotation with a 180 degree roll, which also
                    // resets x and y to 0.
                    if (flipWater)
                    {
                        Vector3 newRotation = new Vector3(0, 0, 180);
                        Quaternion newQuaternion = g.water.transform.rotation;
                        newQuaternion.eulerAngles = newRotation;
                        g.water.transform.rotation = newQuaternion;
                    }

                    isUnderwater = true;
                    RenderSettings.fogEndDistance = 80;
                    RenderSettings.fogColor = new Color(0.2f, 0.25f, 0.3f);
                    gameObject.SendMessage("isUnderwater", isUnderwater);
                    // Returning here skips the exit check for the rest of this frame.
                    return;
                }
            }

            if (isUnderwater)
            {
                if (tf.position.y > g.water.transform.position.y)
                {
                    // Clears only the roll, even when flipWater is false, then restores the stored
                    // fog.
                    Quaternion q = g.water.transform.rotation;
                    Vector3 e = q.eulerAngles;
                    e.z = 0;
                    q.eulerAngles = e;
                    g.water.transform.rotation = q;
                    isUnderwater = false;
                    RenderSettings.fogEndDistance = fogFar;
                    RenderSettings.fogColor = fogClr;
                    gameObject.SendMessage("isUnderwater", isUnderwater);
                }
            }
        }
    }

    public virtual void OnMouseOver()
    {
    }

    public virtual void FixedUpdate()
    {
        if (target == null)
            return;
        // Follow speed is 0.1 during countdown or pan, 0.6 underwater for a car of type "car", and
        // otherwise speed; turbo later multiplies it by 1.2.
        float currSpeed = speed;
        if (g.mode == "countdown" || g.mode == "pan")
            currSpeed = 0.1f;
        if (isUnderwater && g.car.type == "car")
            currSpeed = 0.6f;
        Vector3 tPos = target.position + Vector3.up * height;
        Vector3 desiredPosition;
        // cFinishDelay only counts while the mode is "finish". After 110 fixed steps the camera
        // glides to a spot distance*3 ahead of the car and 5 units above it (22.5 ahead with the
        // default 7.5), looking back with its pitch zeroed.
        if (g.mode == "finish" && (cFinishDelay += 1) > 110)
        {
            desiredPosition = target.position + target.transform.forward * distance * 3;
            desiredPosition.y = target.position.y + 5;
            currSpeed = 2;
            transform.position = Vector3.Lerp(transform.position, desiredPosition, Time.deltaTime * currSpeed);
            transform.LookAt(tPos + Vector3.up * targetHeight);
            Vector3 localEulerAngles = transform.localEulerAngles;
            localEulerAngles.x = 0;
            transform.localEulerAngles = localEulerAngles;
            return;
        }

        if (RuntimeServices.ToBool(g.multiplayerMode))
        {
            if (g.mode == "flagCaptured")
            {
                // On the first step the camera snaps 130 units along the winning base's negative
                // right axis and 30 units up, facing the base. After 110 steps it drifts toward
                // the losing flag at that flag's height.
                cFinishDelay++;
                if (cFinishDelay == 1 && !string.IsNullOrEmpty(g.winningTeam))
                {
                    transform.position = GameObject.Find(RuntimeServices.op_Addition("BaseTeam-", g.winningTeam)).transform.position - GameObject.Find(RuntimeServices.op_Addition("BaseTeam-", g.winningTeam)).transform.right * 130;
                    Vector3 position = transform.position;
                    position.y = position.y + 30;
                    transform.position = position;
                    transform.LookAt(GameObject.Find(RuntimeServices.op_Addition("BaseTeam-", g.winningTeam)).transform.position);
                }

                if (cFinishDelay > 110 && !string.IsNullOrEmpty(g.winningTeam))
                {
                    Transform loserFlag = null;
                    if (g.winningTeam == "red")
                        loserFlag = GameObject.Find("flag-blue").transform;
                    else
                        loserFlag = GameObject.Find("flag-red").transform;
                    currSpeed = 0.1f;
                    Vector3 position2 = transform.position;
                    position2.y = loserFlag.position.y;
                    transform.position = position2;
                    transform.position = Vector3.Lerp(transform.position, loserFlag.position, Time.deltaTime * currSpeed);
                    transform.LookAt(loserFlag.position);
                }

                return;
            }

            // During resetBattle the base shot is applied again every step. Any other multiplayer
            // mode clears the counter, so a later capture starts counting from 1.
            if (g.mode == "resetBattle")
            {
                if (!string.IsNullOrEmpty(g.winningTeam))
                {
                    tf.position = GameObject.Find(RuntimeServices.op_Addition("BaseTeam-", g.winningTeam)).transform.position - GameObject.Find(RuntimeServices.op_Addition("BaseTeam-", g.winningTeam)).transform.right * 130;
                    Vector3 position3 = tf.position;
                    position3.y = position3.y + 30;
                    tf.position = position3;
                    tf.LookAt(GameObject.Find(RuntimeServices.op_Addition("BaseTeam-", g.winningTeam)).transform.position);
                    return;
                }
            }
            else
                cFinishDelay = 0;
        }

        // While the gun pans, the camera trails 5 units behind and 1 unit above the barrel at
        // twice the follow speed and copies its rotation. The field of view narrows by 0.2 per
        // step down to FOVzoom.
        if (g.car.gun.isPanning)
        {
            Transform gunBarrelT = g.car.gun.tf;
            desiredPosition = gunBarrelT.position - gunBarrelT.transform.forward * 5 + gunBarrelT.transform.up * 1;
            tf.position = Vector3.Lerp(tf.position, desiredPosition, Time.deltaTime * currSpeed * 2);
            tf.rotation = gunBarrelT.rotation;
            if (Camera.main.fieldOfView > FOVzoom)
                Camera.main.fieldOfView = Camera.main.fieldOfView - 0.2f;
        }
        else
        {
            // Otherwise the field of view eases back to the baseline. With turbo it keeps widening
            // up to FOV plus 0.15 per unit of car speed, so at 40 units per second the cap is 6
            // degrees wider, and the camera follows 20% faster while it widens.
            if (Camera.main.fieldOfView < FOV)
                Camera.main.fieldOfView = Camera.main.fieldOfView + 0.2f;
            if (g.car.turboActive)
            {
                if (Camera.main.fieldOfView < FOV + g.car.rigidbody.velocity.magnitude * 0.15f)
                {
                    Camera.main.fieldOfView = Camera.main.fieldOfView + 0.2f;
                    currSpeed *= 1.2f;
                }
            }
            else
            if (Camera.main.fieldOfView > FOV)
                Camera.main.fieldOfView = Camera.main.fieldOfView - 0.2f;
            // Scales the camera's x and y by fieldOfView/60, so a 72 degree view gives a scale of
            // 1.2.
            Vector3 localScale = Camera.main.transform.localScale;
            localScale.x = Camera.main.fieldOfView / 60;
            Camera.main.transform.localScale = localScale;
            localScale = Camera.main.transform.localScale;
            localScale.y = localScale.x;
            Camera.main.transform.localScale = localScale;
            // Target spot is distance behind the car, at the height of the target plus height.
            // Because prevMode starts empty, the first step snaps unless the mode is also empty.
            desiredPosition = target.position - target.transform.forward * distance;
            desiredPosition.y = tPos.y;
            if (g.mode == prevMode)
                tf.position = Vector3.Lerp(tf.position, desiredPosition, Time.deltaTime * currSpeed);
            else
                tf.position = desiredPosition;
            tf.LookAt(tPos + Vector3.up * targetHeight);
            prevMode = g.mode;
        }
    }

    public virtual void Main()
    {
    }
}
