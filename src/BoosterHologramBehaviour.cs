/*
 * Drives an entity through a random routine of idling or walking. Every 1 to 10 seconds Update
 * draws a new decision, and on every frame it runs Idle or Walk. Walk keeps a Path between frames.
 * When there is no path, or FollowPath reports it reached or blocked, MakePath tries up to five
 * random rays and keeps the first that hits no ground-mask geometry within MAX_DISTANCE.
 * FollowPath turns the owner toward the path end, and Walk sets the Run animator parameters. Idle
 * drops the path, so the next walk plans a fresh one.
 */
using UnityEngine;

internal class BoosterHologramBehaviour : IBehaviour
{
    private enum Decision
    {
        Idle,
        Walk
    }

    private struct Path
    {
        public Vector2 start;
        public Vector2 end;
    }

    /// <summary>
    /// Set when a new path is made, so the first FollowPath after it only rotates toward the end
    /// and skips the sphere test.
    /// </summary>
    private bool changeDir;
    private ILogger logger;
    private float DEBUG_RAY_TIME = 0.5f;
    private float MAX_DISTANCE = 10;
    private float lastDecisionTime = 0f;
    private float decisionDuration = 0f;
    private Decision decision;
    private Entity attacker;
    private Path path;
    private bool havePath;

    public BoosterHologramBehaviour(Entity attacker, ILogger logger)
    {
        this.attacker = attacker;
        this.logger = logger;
    }

    public override BehaviourType Type { get { return BehaviourType.Hologram; } }

    private Decision MakeDecision()
    {
        // The int overload of Random.Range excludes the upper bound, so this yields 0 or 1, an
        // even split between Idle and Walk.
        int decision = Random.Range(0, 2);
        switch (decision)
        {
            case 0:
                return Decision.Idle;
            case 1:
                return Decision.Walk;
        }
        return Decision.Idle;
    }

    public override bool Update()
    {
        // decisionDuration starts at 0, so the first Update always draws a decision. After that, a
        // new one is drawn once the random span of 1 to 10 seconds has passed.
        if (Time.time - lastDecisionTime > decisionDuration)
        {
            decision = MakeDecision();
            decisionDuration = Random.Range(1f, 10f);
            if (logger != null)
                logger.Send("Make decision: " + decision +", duration = " + decisionDuration);
            lastDecisionTime = Time.time;
        }

        switch (decision)
        {
                case Decision.Idle:
                    Idle();
                break;
                case Decision.Walk:
                    Walk();
                break;
        }
        return true;
    }

    private void Walk()
    {
        Entity action = GetOwner();
        if (action == null)
            return;
        Animator animator = action.Animator;
        if (animator == null)
            return;
        // FollowPath runs only when a path exists. A false result, from arrival or an obstacle,
        // replaces the path with a new one in the same call.
        if (!havePath || !FollowPath())
        {
            havePath = MakePath();
            if (havePath)
            {
                if (logger != null)
                    logger.Send("New path is created");
                changeDir = true;
            }
        }
        else
        {
            // Only animator parameters change here, together with the rotation set in FollowPath;
            // nothing in this file writes Position.
            animator.SetBool("Run", true);
            animator.SetFloat("X", 0);
            animator.SetFloat("Y", 1);
        }
    }

    private void Idle()
    {
        Entity action = GetOwner();
        if (action == null)
            return;
        Animator animator = action.Animator;
        if (animator == null)
            return;
        animator.SetBool("Run", false);
        animator.SetFloat("X", 0);
        animator.SetFloat("Y", 0);
        // Dropping the path means the next Walk decision plans a new path from wherever the owner
        // is by then.
        havePath = false;
    }

    private Vector2 GetDirection()
    {
        float angle = Random.Range(-360, 360);
        return new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
    }

    private bool MakePath()
    {
        Entity action = GetOwner();
        if (action == null)
            return false;
        int i = 0;
        // At most five attempts. If every ray hits ground-mask colliders, MakePath returns false
        // and Walk tries again on the next frame.
        while (i < 5f)
        {
            Vector2 dir = GetDirection();
            Vector3 worldDir = action.Transform.TransformDirection(new Vector3(dir.x, 0, dir.y));
            RaycastHit hit;
            Ray ray = new Ray(action.Position + Vector3.up, worldDir);
            Vector3 end = action.Position + ray.direction * MAX_DISTANCE;
            Debug.DrawRay(ray.origin, MAX_DISTANCE * ray.direction, Color.green, DEBUG_RAY_TIME);
            ++i;
            // A hit within MAX_DISTANCE blocks that direction. Only a fully clear ray becomes a
            // path, and its end lies MAX_DISTANCE (10) units out along the ray.
            if (Physics.Raycast(ray, out hit, MAX_DISTANCE, LayerUtils.GroundMask()))
            {
                continue;
            }
            path = new Path()
            {
                start = new Vector2(action.Position.x, action.Position.z), 
                end = new Vector2(end.x, end.z)
            };
            return true;
           
        }
        return false;
    }

    private bool FollowPath()
    {
        Entity action = GetOwner();
        if (action == null)
            return true;
        Vector2 pos = new Vector2(action.Position.x, action.Position.z);
        float dx = Mathf.Abs(path.end.x - pos.x);
        float dy = Mathf.Abs(path.end.y - pos.y);
        // Arrival uses a box of 0.5 on each of X and Z. For example, end (10, 4) with position
        // (9.6, 4.3) counts as reached.
        bool reached = dx < 0.5f && dy < 0.5f;
        if (reached)
        {
            return false;
        }
        if (!changeDir)
        {
            
            if (CheckForObstacle())
            {
                if (logger != null)
                    logger.Send("Came upon the wall");
                return false;
            }
            
        }
        changeDir = false;
        Vector2 dir = path.end - pos;
        dir.Normalize();
        // Vector2.y holds world Z, so it goes into the Z slot of the look direction.
        action.Rotation = Quaternion.LookRotation(new Vector3(dir.x, 0, dir.y));
        return true;
    }

    private bool CheckForObstacle()
    {
        Entity action = GetOwner();
        if (action == null)
            return true;
        // A sphere of radius 0.8 centred one unit above the owner. Any ground-mask collider
        // overlapping it ends the current path.
        if (Physics.CheckSphere(action.Position + Vector3.up, 0.8f, LayerUtils.GroundMask()))
        {
            return true;
        }
        return false;
    }
}
