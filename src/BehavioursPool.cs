/*
 * Recycles MoveBehaviour and RotateBehaviour instances through two stacks. The Get methods pop a
 * stored instance, or construct a new one when the stack is empty. Release pushes a behaviour back
 * according to its Type.
 */
using System.Collections.Generic;

class BehavioursPool
{
    class MoveInternalPool
    {
        Stack<MoveBehaviour> moveItems = new Stack<MoveBehaviour>();

        public MoveInternalPool() { }

        public MoveBehaviour Pop(UserInputManager inputManager)
        {
            // The input manager reaches only newly constructed behaviours; a popped one keeps what
            // it was built with.
            return moveItems.Count > 0 ? moveItems.Pop() : new MoveBehaviour(inputManager);
        }

        public void Push(MoveBehaviour beh)
        {
            moveItems.Push(beh);
        }

        public void Dispose()
        {
            moveItems.Clear();
        }
    }

    class RotateInternalPool
    {
        Stack<RotateBehaviour> rotateItems = new Stack<RotateBehaviour>();
        
        public RotateInternalPool() { }
        
        public RotateBehaviour Pop(UserInputManager inputManager, AppConfig config)
        {
            // Likewise, the input manager and config are used only when the stack is empty.
            return rotateItems.Count > 0 ? rotateItems.Pop() : new RotateBehaviour(inputManager, config);
        }

        public void Push(RotateBehaviour beh)
        {
            rotateItems.Push(beh);
        }

        public void Dispose()
        {
            rotateItems.Clear();
        }
    }

    MoveInternalPool movePool = new MoveInternalPool();
    RotateInternalPool rotatePool = new RotateInternalPool();

    public BehavioursPool() { }

    public MoveBehaviour GetMoveBehaviour(UserInputManager inputManager)
    {
        return movePool.Pop(inputManager);
    }

    public RotateBehaviour GetRotateBehaviour(UserInputManager inputManager, AppConfig config)
    {
        return rotatePool.Pop(inputManager, config);
    }

    public void Release(IBehaviour bevavior)
    {
        if (bevavior == null)
            return;
        // Anything other than a Move or Rotate behaviour of the matching class is ignored. There
        // is no duplicate check, so releasing one instance twice lets two callers receive it.
        switch (bevavior.Type)
        {
            case BehaviourType.Move:
                var body = bevavior as MoveBehaviour;
                if (body != null)
                {
                    movePool.Push(body);
                }
                break;
            case BehaviourType.Rotate:
                var hand = bevavior as RotateBehaviour;
                if (hand != null)
                {
                    rotatePool.Push(hand);
                }
                break;
        }
    }

    /// <summary>
    /// Clearing drops the stored instances without calling Dispose on them.
    /// </summary>
    public void Dispose()
    {
        movePool.Dispose();
        rotatePool.Dispose();
    }
}
