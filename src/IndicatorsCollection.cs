/*
 * Tracks which coloured indicator circles a person shows and, through the owner, tells all clients
 * when a circle turns on or off. Add and Remove treat a circle as a single flag, while AddStack
 * and RemoveStack keep a count so overlapping sources share one circle.
 */
using System.Collections.Generic;

class IndicatorsCollection {
    ServerPersonBehaviour owner;
    Dictionary<IndicatorType, int> ColorCircles = new Dictionary<IndicatorType, int>();

    public IndicatorsCollection(ServerPersonBehaviour ow) {
        owner = ow;
    }

    public bool ColorCircleExist(IndicatorType circle) {
        int va = 0;
        if (ColorCircles.TryGetValue(circle, out va)) {
            return va > 0;
        }
        return false;
    }

    public void ColorCircleAdd(IndicatorType circle) {
        if (ColorCircles.ContainsKey(circle))
            return;

        ColorCircles[circle] = 1;

        owner.NotifyAllAboutColorCircle(circle, true);
    }

    public void ColorCircleRemove(IndicatorType circle) {
        if (!ColorCircles.ContainsKey(circle))
            return;

        ColorCircles.Remove(circle);
        owner.NotifyAllAboutColorCircle(circle, false);
    }

    /// <summary>
    /// Notifies only on the first stack. For example, two calls give 2 and notify once; two
    /// RemoveStack calls then give 1 silently and 0 with an off notice.
    /// </summary>
    public void ColorCircleAddStack(IndicatorType circle) {
        int va = 0;
        if (!ColorCircles.TryGetValue(circle, out va)) {
            va = 0;
        }

        va++;

        ColorCircles[circle] = va;

        if (va == 1)
            owner.NotifyAllAboutColorCircle(circle, true);
    }

    public void ColorCircleRemoveStack(IndicatorType circle) {
        int va = 0;
        if (!ColorCircles.TryGetValue(circle, out va)) {
            va = 0;
        }

        va--;

        ColorCircles[circle] = va;

        // The entry is kept at zero or below rather than removed, so Count still includes it and
        // ColorCircleAdd returns early for it, while ToList and ColorCircleExist skip it.
        if (va <= 0)
            owner.NotifyAllAboutColorCircle(circle, false);
    }

    /// <summary>
    /// Clears without notifying clients.
    /// </summary>
    public void Clear() {
        ColorCircles.Clear();
    }

    public int Count {
        get {
            return ColorCircles.Count;
        }
    }

    public List<IndicatorType> ToList() {
        List<IndicatorType> res = new List<IndicatorType>();
        foreach (var item in ColorCircles) {
            if (item.Value > 0) {
                res.Add(item.Key);
            }
        }
        return res;
    }
}
