/*
 * Base scenario type whose Init, a no-op here, receives the server map.
 */
using Assets.Scripts.InstanceServer;

class Scenario 
{
    public Scenario() { }

    public virtual void Init(Map serverMap) { }
}
