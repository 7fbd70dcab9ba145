/*
 * A rocket fired by a Car: fire prepares it and then runs UpdateCollisionCheck every 0.05 s while
 * alive, and explode damages and pushes nearby enemies. It explodes on a collision, on reaching
 * the water height, or when the check sees it has passed its closest point to a locked target;
 * otherwise Destroy removes it 4 s after launch. The alive flag links these: it ends the check
 * loop, lets Update hold the body still, and makes later explode calls return at once. fireShow is
 * a variant aimed at a given target that sends no doDamage message.
 */
using UnityEngine;
using System.Collections;

public class Rocket : MonoBehaviour
{
    string type = "rocket";
    /// <summary>
    /// Flat multiplayer damage, scaled by the target's armorCoef instead of by distance.
    /// </summary>
    int dmgMultiplayer = 22;
    public float dmgCoef = 1.8f;

    Rigidbody rb;
    public int forceMag = 4000;
    public float forceMagUp = 1.0f;
    /// <summary>
    /// Radius within which explode hurts enemies; player rockets get it rewritten by
    /// UpdateCollisionCheck, others keep this value.
    /// </summary>
    public float explodeDistThresh = 2.0f;
    public float distToPlayerCoef = 0.015f;
    float curDistToPlayer = 0.0f;
    public GameObject detonator;
    public GameObject detonator_red;
    public GameObject detonator_blue;
    public GameObject smoketrailHot;
    public GameObject smoketrailHot_red;
    public GameObject smoketrailHot_blue;
    public GameObject smoketrail;
    object enemies;
    public GameObject fx_splash;
    public GameObject fx_splash2;
    public AudioClip snd_Launch;
    public AudioClip snd_Splash;
    AudioSource snd;
    [HideInInspector]
    public Car car;
    Game g;
    Transform tf;
    Car closestEnemy;
    /// <summary>
    /// Starts large so the first measured distance counts as closer; kept as a truncated int.
    /// </summary>
    int prevDist = 999999;
    Vector3 prevPos;
    bool alive = false;

    bool forShowOnly = false;
    [HideInInspector]
    public Car enemyTargetForShowOnly;

    public void Awake()
    {
        tf = transform;
        rb = GetComponent<Rigidbody>();
        gameObject.tag = "rocket";
        g = (Game)FindObjectOfType(typeof(Game));
    }

    /// <summary>
    /// With a forced target, collisions are turned off, so only the distance check or the water
    /// check can set the rocket off.
    /// </summary>
    public void fireShow(Car _car, Car forceTarget)
    {
        if (forceTarget)
        {
            enemyTargetForShowOnly = forceTarget;
            GetComponent<Rigidbody>().detectCollisions = false;
        }
        forShowOnly = true;
        StartCoroutine(fire(_car));
    }

    public IEnumerator fire(Car _car) {
        alive = true;
        car = _car;
        type = car.gun.type;

        //MULTIPLAYER LIGHT & SMOKETRAIL
        if (Equals(g.multiplayerMode, "arena"))
        {
            // In arena mode the team picks the hot trail and detonator prefabs and the light
            // color; the tint goes on the shared material, so every object using it changes too.
            if (car.teamName == "blue")
            {
                smoketrailHot = smoketrailHot_blue;
                light.color = Color.blue;
                smoketrailHot.renderer.sharedMaterial.color = Color.blue;
                detonator = detonator_blue;
            }
            else
            {
                smoketrailHot = smoketrailHot_red;
                light.color = Color.red;
                smoketrailHot.renderer.sharedMaterial.color = Color.red;
                detonator = detonator_red;
            }
        }



        //IGNORE COLLISION OF CurCar
        Component[] colliderArray = car.transform.GetComponentsInChildren(typeof(Collider));
        // Stops the rocket from hitting the car that fired it at launch.
        foreach (Component collider in colliderArray)
            Physics.IgnoreCollision((Collider)collider, GetComponent<Collider>());

        //IGNORE COLLISION OF Player's CAR
        if (Boo.Lang.Runtime.RuntimeServices.ToBool(g.multiplayerMode))
        {
            // In multiplayer the local player's car is ignored as well, whichever car fired.
            Component[] colliderArray2 = g.car.transform.GetComponentsInChildren(typeof(Collider));
            foreach (Component collider in colliderArray2)
                Physics.IgnoreCollision((Collider)collider, GetComponent<Collider>());
        }

        // The prefab references are replaced by spawned instances, which Update moves with the
        // rocket and explode destroys.
        smoketrail = (GameObject)Instantiate(smoketrail, tf.position, Quaternion.identity);
        smoketrailHot = (GameObject)Instantiate(smoketrailHot, tf.position, Quaternion.identity);

        snd = (AudioSource)gameObject.AddComponent(typeof(AudioSource));
        snd.PlayOneShot(snd_Launch);
        prevPos = tf.position;
        // Fallback lifetime for a rocket that never explodes.
        Destroy(gameObject, 4);


        // explode clears alive, which ends this loop at its next check.
        while (alive)
        {
            UpdateCollisionCheck();
            yield return new WaitForSeconds(0.05f);
        }
    }

    public void Update()
    {
        if (smoketrail)
            smoketrail.gameObject.transform.position = rb.position;
        if (smoketrailHot)
            smoketrailHot.gameObject.transform.position = rb.position;

        // Before fire and after explode the body is held still, so the hidden rocket does not
        // drift during its last second.
        if (!alive) GetComponent<Rigidbody>().velocity = Vector3.zero;
    }

    public void UpdateCollisionCheck()
    {
        if (g.water)
            if (tf.position.y <= g.water.transform.position.y)
                StartCoroutine(explode());


        int curDist;

        // Show mode detonates within 4 units of the forced target or once the distance starts to
        // grow, and skips normal targeting.
        if (enemyTargetForShowOnly)
        {
            curDist = (int)Vector3.Distance(tf.position, enemyTargetForShowOnly.tf.position);
            if (curDist < 4 || curDist > prevDist)
                StartCoroutine(explode());
            prevDist = (int)Vector3.Distance(tf.position, enemyTargetForShowOnly.tf.position);
            return;
        }


        // A larger distance than last time means the rocket has passed its nearest point to the
        // target, so it detonates there.
        if (closestEnemy != null)
        {
            curDist = (int)Vector3.Distance(tf.position, closestEnemy.tf.position);
            if (curDist > prevDist)
                StartCoroutine(explode());
            prevDist = curDist;
        }
        else
        {
            if (!g.car)
                return;

            curDistToPlayer = Vector3.Distance(tf.position, g.car.tf.position); //Distance from rocket to player car

            // Only player rockets lock on; the radius grows with distance from the player car, so
            // a non-jet 1000 units away gets 6 + 1000 × 0.015 = 21, reaching the cap of 80 past
            // about 4933 units.
            if (car.isPlayer)
            {
                if (car.type == "jet")
                    explodeDistThresh = 8 + (curDistToPlayer * distToPlayerCoef);
                else
                    explodeDistThresh = 6 + (curDistToPlayer * distToPlayerCoef);
                if (explodeDistThresh > 80) explodeDistThresh = 80;

                // Locks the first enemy inside the radius whose distance is no more than the last
                // recorded one.
                foreach (Car enemy in g.getEnemies())
                {
                    curDist = (int)Vector3.Distance(tf.position, enemy.tf.position); //Distance from rocket to enemy
                    if (curDist >= explodeDistThresh)
                        continue;
                    if (curDist <= prevDist)
                    {
                        closestEnemy = enemy;
                        prevDist = curDist;
                        break;
                    }
                }
            }
        }
    }

    public void OnCollisionEnter(Collision collision)
    {
        StartCoroutine(explode());
    }

    public IEnumerator explode()
    {
        // Returns for a rocket not yet fired or already exploded; the main path clears alive
        // before its first yield, so repeat calls in one frame act once.
        if (!alive)
            yield break;

        snd.Stop(); //Rocket Launch, Loud

        Instantiate(detonator, transform.position, Quaternion.identity); //Boom
        if (g.water)
        {
            // Splash effects appear when the rocket is lower than one unit above the water;
            // setting the x angle to -90 turns each effect's forward axis straight up.
            if (!(tf.position.y >= (g.water.transform.position.y + 1))) //if explode in water
            {
                snd.PlayOneShot(snd_Splash);
                GameObject fx = (GameObject)Instantiate(fx_splash, tf.position, Quaternion.identity);
                Quaternion r1 = fx.transform.rotation;
                Vector3 E1 = fx.transform.rotation.eulerAngles;
                E1.x = -90;
                r1.eulerAngles = E1;
                fx.transform.rotation = r1;
              
              
                fx = (GameObject)Instantiate(fx_splash2, tf.position, Quaternion.identity);
                r1 = fx.transform.rotation;
                E1 = fx.transform.rotation.eulerAngles;
                E1.x = -90;
                r1.eulerAngles = E1;
                fx.transform.rotation = r1;                
            }
        }

        object[] enemies = new object[0];

        if (g == null)
        {
            Destroy(gameObject);
            yield break;
        }
        // Player rockets can hit every enemy; other rockets can hit only the player's car.
        if (car.isPlayer)
            enemies = (object[])g.getEnemies().ToBuiltin(typeof(object));
        else
        {
            if (g.car != null)
                enemies = new Car[] { g.car };
        }

        Vector3 imp;
        float dist, dmg;
        foreach (Car enemy in enemies)
        {
            dist = Vector3.Distance(rb.position, enemy.GetComponent<Rigidbody>().position);
            if (dist >= explodeDistThresh)
                continue;

            // Single-player damage falls off with distance: radius 21 and distance 11 give -5 - 10
            // × 1.8 = -23, and the player takes a tenth, -2.3.
            dmg = -5 - (explodeDistThresh - dist) * dmgCoef;

            // Multiplayer uses flat damage instead, zero within a team, and sends it to the firing
            // car as doDamage rather than applying it here.
            if (Boo.Lang.Runtime.RuntimeServices.ToBool(g.multiplayerMode))
            {
                dmg = -dmgMultiplayer * enemy.armorCoef;
                if (car.teamName == enemy.teamName)
                    dmg = 0;
                if (!forShowOnly)
                {
                    ArrayList parameters = new ArrayList();
                    parameters.Add(g.car);
                    parameters.Add(enemy);
                    parameters.Add(dmg);
                    car.SendMessage("doDamage", parameters);
                }
            }
            else
            {
                if (enemy.isPlayer)
                    enemy.addHealth(dmg * 0.1f);
                else
                    enemy.addHealth(dmg);
            }

            // Clamping to half the radius limits the push near the center, where dividing by a
            // tiny distance would grow huge; with radius 2 a hit at 0.5 counts as 1.
            if (dist < (explodeDistThresh / 2))
                dist = (explodeDistThresh / 2);

            imp = enemy.GetComponent<Rigidbody>().position - rb.position + rb.velocity / dist
                + new Vector3(0, forceMagUp / dist, 0);
            enemy.rb.AddForce((imp / dist) * forceMag);
        }

        if (renderer)
            renderer.enabled = false;
        // Clearing alive ends the check loop and blocks further explosions.
        alive = false;
        //SECOND RENDERER
        if (tf.childCount != 0)
            tf.GetChild(0).renderer.enabled = false;

        // The trails go first; the rocket stays 1 s so its light can fade.
        Destroy(smoketrail, 0.5f);
        Destroy(smoketrailHot);
        Destroy(gameObject, 1);

        // Intensity drops 4% per step; from 1 it passes below 0.2 after 40 steps, about 0.4 s or
        // more.
        while (!alive)
        {
            light.intensity *= 0.96f;
            if (light.intensity < 0.2f)
            {
                light.enabled = false;
                break;
            }

            yield return new WaitForSeconds(0.01f);
        }
    }

    public void Main()
    { }
}
