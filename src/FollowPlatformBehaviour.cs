/*
 * Keeps the owner riding a platform by making it a child of the platform under it, and restores
 * its earlier parent once it steps off.
 */
using System.Diagnostics;
using UnityEngine;

using Debug = UnityEngine.Debug;

class FollowPlatformBehaviour : IBehaviour {
    private Transform platform;
    private Transform original;

 private ILogger logger;

    public FollowPlatformBehaviour(ILogger logger) {
        this.logger = logger;
    }

    override public BehaviourType Type {
        get { return BehaviourType.FollowPlatform; }
    }

    override public bool Update() {
        RaycastHit hitInfo;
        // The ray runs from 0.5 above the owner to 0.5 below, on the Platform layer only; the hit
        // collider's parent is the platform.
        if (Physics.Raycast(owner.Position + Vector3.up * 0.5f, Vector3.down, out hitInfo, 1.0f, 1 << LayerMask.NameToLayer("Platform"))) {
            Transform platform = hitInfo.collider.gameObject.transform.parent;
            if (this.platform != platform) {
                if (logger != null) {
                    logger.Send("Attach " + owner.name + " to platform");
                }
                // The original parent is saved only on the first attach, so stepping from one
                // platform onto another never saves a platform as the original.
                if (this.platform == null) {
                    original = owner.transform.parent;
                }
                this.platform = platform;
                owner.transform.parent = this.platform;
            }
        } else if (platform != null) {
            if (logger != null) {
                logger.Send("Detach " + owner.name + " from platform");
            }
            owner.transform.parent = original;
            platform = null;
        }
        return true;
    }
}
