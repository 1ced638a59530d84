/*
 * Runs a simple bot that, while its owner is alive, picks Idle, Walk or Shoot every 1 to 3
 * seconds. Walk steers toward a random point found by findNewTarget and advances the transform
 * with makeNextStep, which will not move into ground-mask geometry. Shoot picks a random contender
 * from the NetworkManager's shared data, sends OnHitTarget to the server through that contender's
 * view, and then falls back to Idle. targetPos holds state between frames: Vector2.zero means no
 * target, so Create and arrival both reset it.
 */
using uLink;
using UnityEngine;

internal class BotStupidBehaviour : IBehaviour
{
    private enum Decision
    {
        Idle,
        Walk,
        Shoot
    }

    /// <summary>
    /// Step length per Walk call along the owner's forward axis, so the distance covered per second
    /// depends on how often Update runs.
    /// </summary>
    private const float _SPEED = 0.05f;
    private ILogger logger;
    private NetworkManager networkManager;
    private float DEBUG_RAY_TIME = 0.5f;
    private float MAX_DISTANCE = 10;
    private float lastDecisionTime = 0f;
    private float decisionDuration = 0f;
    private Decision decision;
    /// <summary>
    /// Vector2.zero doubles as the "no target" marker, so a target that lands exactly on world X/Z
    /// zero would also count as none.
    /// </summary>
    private Vector2 targetPos = Vector2.zero;

    public BotStupidBehaviour(ILogger logger, NetworkManager networkManager)
    {
        this.logger = logger;
        this.networkManager = networkManager;
    }

    public override BehaviourType Type { get { return BehaviourType.StupidBot; } }

    public override void Interrupt(BehaviourType reason)
    {
        base.Interrupt(reason);
        // Resetting to Idle stops Walk or Shoot, but lastDecisionTime is left alone, so the
        // current decision span still runs out on schedule.
        decision = Decision.Idle;
    }

    public override void Create(Entity owner)
    {
        base.Create(owner);
        targetPos = Vector2.zero;
    }

    private Decision MakeDecision()
    {
        // Yields 0, 1 or 2, because the int overload excludes the upper bound.
        int decision = Random.Range(0, 3);
        switch (decision)
        {
            case 0:
                return Decision.Idle;
            case 1:
                return Decision.Walk;
            case 2:
                return Decision.Shoot;
        }
        return Decision.Idle;
    }


    public override bool Update()
    {
        Entity action = GetOwner();
        if (action == null)
            return true;
        // A dead owner makes no decisions and does nothing, yet Update still returns true.
        if (!action.RpgData.IsDead)
        {
            if (Time.time - lastDecisionTime > decisionDuration)
            {
                decision = MakeDecision();
                decisionDuration = Random.Range(1f, 3f);
                if (logger != null)
                    logger.Send("Make decision: " + decision + ", duration = " + decisionDuration);
                lastDecisionTime = Time.time;
            }

            switch (decision)
            {
                case Decision.Idle:
                    break;
                case Decision.Walk:
                    Walk();
                    break;
                case Decision.Shoot:
                    Shoot();
                    break;
            }
        }
        
        return true;
    }

    private void Shoot()
    {
        Entity action = GetOwner();
        System.Collections.Generic.List<GameObject> players = networkManager.SharedData.GetContenders();
        int size = players.Count;
        if (size > 0)
        {
            // Next(0, size) returns an index in [0, size), so every contender can be chosen.
            System.Random r = new System.Random();
            int index = r.Next(0, size);
            GameObject trg = players[index];
            PersonDataReceiver reciever = trg.GetComponent<PersonDataReceiver>();
            // The RPC goes to the server through the target's network view. It carries the
            // shooter's direction, ammo type and view id, the shooter's position and the target's
            // transform position; the remaining literal arguments are passed as given.
            reciever.View.RPC("OnHitTarget", RPCMode.Server, 
                action.Direction, 
                action.RpgData.AmmoType, 
                action.View.viewID, 
                0f, 
                0f, 
                1, 
                owner.Position,
                reciever.transform.position, 0, string.Empty);
        }
        // Each Shoot decision fires once. The rest of its span is then spent idle.
        decision = Decision.Idle;
    }

    private void Walk()
    {
        Entity action = GetOwner();
        if (action == null)
            return;
        if (targetPos == Vector2.zero)
        {
            targetPos = findNewTarget(action);
        }
        Vector2 pos = new Vector2(action.Position.x, action.Position.z);
        float dx = Mathf.Abs(targetPos.x - pos.x);
        float dy = Mathf.Abs(targetPos.y - pos.y);
        // The arrival box is 0.3 per axis. For example, target (5, 5) with position (4.8, 5.1) is
        // reached, and the bot then idles with no target.
        bool reached = dx < 0.3f && dy < 0.3f;
        if (reached)
        {
            targetPos = Vector2.zero;
            decision = Decision.Idle;
        } else if (!makeNextStep(action))
        {
            targetPos = findNewTarget(action);
        }
    }

    private bool makeNextStep(Entity ent)
    {
        Vector3 nextStep = ent.Transform.position + ent.Transform.forward * _SPEED;
        // Tests a 0.6-radius sphere one unit above the next position, and moves only when it is
        // clear.
        if (Physics.CheckSphere(nextStep + Vector3.up, 0.6f, LayerUtils.GroundMask()))
        {
            return false;
        }
        ent.Transform.position = nextStep;

        return true;
    }

    private Vector2 findNewTarget(Entity ent)
    {
        // Tries distances 10, 9 and so on down to 1, with five random directions each, which makes
        // up to 50 sphere casts. The 0.6 radius matches makeNextStep. When every cast fails, the
        // result is Vector2.zero, which Walk treats as no target.
        for (float dist = MAX_DISTANCE; dist > 0; dist--)
        {
            int j = 0;
            while (j < 5)
            {
                float angle = Random.Range(-360, 360);
                Vector2 dir = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
                Vector3 worldDir = ent.Transform.TransformDirection(new Vector3(dir.x, 0, dir.y));
                RaycastHit hit;
                Ray ray = new Ray(ent.Position + Vector3.up, worldDir);
                Vector3 end = ent.Position + ray.direction * dist;
                Debug.DrawRay(ray.origin, dist * ray.direction, Color.green, DEBUG_RAY_TIME);
                ++j;
                if (Physics.SphereCast(ray, 0.6f, out hit, dist, LayerUtils.GroundMask()))
                {
                    continue;
                }
                Vector2 target = new Vector2(end.x, end.z);
                Vector2 pos = new Vector2(ent.Position.x, ent.Position.z);
                Vector2 steerDir = target - pos;
                steerDir.Normalize();
                // Facing the target matters because makeNextStep moves along Transform.forward.
                ent.Rotation = Quaternion.LookRotation(new Vector3(steerDir.x, 0, steerDir.y));

                return target;
            }
        }
        return Vector2.zero;
    }
}
