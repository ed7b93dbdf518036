// Replacement of the iTween tweening library, written from the game's calls: a tween is a component
// on its target that moves the world position, Euler angles, local scale or a float to its goal
// over "time" seconds of frames, sends "onupdate" each frame and "oncomplete" at the end, then
// removes itself. A new tween of the same kind on an object replaces the running one.
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType { easeOutBack }

    string kind;
    Hashtable args;
    Vector3 from, to;
    float start, time;

    public static Hashtable Hash(params object[] args)
    {
        Hashtable hash = new Hashtable();
        for (int i = 0; i + 1 < args.Length; i += 2) hash[args[i]] = args[i + 1];
        return hash;
    }

    public static void MoveTo(GameObject target, Vector3 position, float time) => MoveTo(target, Hash("position", position, "time", time));
    public static void MoveTo(GameObject target, Hashtable args) => Launch(target, "position", target.transform.position, (Vector3)args["position"], args);
    public static void RotateTo(GameObject target, Vector3 rotation, float time) =>
        Launch(target, "rotation", target.transform.eulerAngles, rotation, Hash("time", time));
    public static void ScaleTo(GameObject target, Vector3 scale, float time) => ScaleTo(target, Hash("scale", scale, "time", time));
    public static void ScaleTo(GameObject target, Hashtable args) => Launch(target, "scale", target.transform.localScale, (Vector3)args["scale"], args);
    public static void ValueTo(GameObject target, Hashtable args) =>
        Launch(target, "value", new Vector3(Convert.ToSingle(args["from"]), 0, 0), new Vector3(Convert.ToSingle(args["to"]), 0, 0), args);

    static void Launch(GameObject target, string kind, Vector3 from, Vector3 to, Hashtable args)
    {
        foreach (iTween running in target.components.OfType<iTween>().Where(t => t.kind == kind))
        {
            running.enabled = false;
            Destroy(running);
        }
        iTween tween = target.AddComponent<iTween>();
        tween.kind = kind;
        tween.args = args;
        tween.from = from;
        tween.to = to;
        tween.start = Time.time;
        tween.time = args.ContainsKey("time") ? Convert.ToSingle(args["time"]) : 1;
    }

    void Update()
    {
        bool done = Time.time >= start + time;
        float t = done ? 1 : (Time.time - start) / time;
        if (args["easetype"] is EaseType)
        {
            t -= 1;
            t = t * t * (2.70158f * t + 1.70158f) + 1;
        }
        Vector3 value = done ? to : from + (to - from) * t;
        switch (kind)
        {
            case "position": transform.position = value; break;
            case "rotation": transform.eulerAngles = value; break;
            case "scale": transform.localScale = value; break;
            case "value": Send("onupdate", value.x); break;
        }
        if (done)
        {
            Destroy(this);
            Send("oncomplete", args["oncompleteparams"]);
        }
    }

    void Send(string message, object value)
    {
        if (args[message] is string method) (args[message + "target"] as GameObject ?? gameObject).SendMessage(method, value);
    }
}
